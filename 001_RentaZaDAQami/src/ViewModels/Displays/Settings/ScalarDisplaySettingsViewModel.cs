/*
 * Keeps an editable copy of a scalar display's value font size: the constructor copies it from the
 * display model, the bound ValueFontSize property tracks edits and raises change notification, and
 * OnSaveSettings writes the edited value back to that same model before the base save runs.
 */
using MelvaVik;

namespace RentaZa.DAQami.ViewModels.Displays.Settings
{
    public class ScalarDisplaySettingsViewModel : SettingsViewModel
    {
        #region Fields

        private readonly ScalarViewDisplayModel _displayModel;
        private int _valueFontSize;
        #endregion Fields

        #region Public Methods

        public ScalarDisplaySettingsViewModel(ScalarViewDisplayModel displayModel)
            : base(displayModel)
        {
            _displayModel = displayModel;

            ValueFontSize = displayModel.ValueFontSize;
        }

        #endregion Public Methods

        #region Overriden methods

        /// <summary>
        /// Called when [save settings].
        /// </summary>
        /// <param name="param">The param.</param>
        protected override void OnSaveSettings(object param)
        {
            // The model is only updated here, so edits made before a save leave the display
            // unchanged.
            _displayModel.ValueFontSize = ValueFontSize;

            base.OnSaveSettings(param);
        }

        #endregion Overriden methods

        public int ValueFontSize
        {
            get { return _valueFontSize; }
            set
            {
                if (_valueFontSize != value)
                {
                    _valueFontSize = value;
                    OnPropertyChanged(() => ValueFontSize);
                }
            }
        }
    }


}
