/*
 * Holds a graph cursor's X and Y position and its checked state, raising a change notification
 * only when a value actually changes.
 */
namespace RentaZa.DAQami.ViewModels.Displays.GraphHelpers
{
    public class CursorViewModel : ViewModel
    {
        private double _x;
        private double _y;
        private bool _checked;

        #region Public Properties
        public bool Checked
        {
            get { return _checked; }

            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    OnPropertyChanged("Checked");
                }
            }
        }

        public double X
        {
            get { return _x; }

            set
            {
                // Exact double comparison: any difference notifies, and since NaN never equals
                // itself, assigning NaN notifies every time.
                if (_x != value)
                {
                    _x = value;
                    OnPropertyChanged("X");
                }
            }
        }

        public double Y
        {
            get { return _y; }

            set
            {
                if (_y != value)
                {
                    _y = value;
                    OnPropertyChanged("Y");
                }
            }
        }
        #endregion
    }
}
