using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    /// Shows a view as a modal dialog for a view model. The owner window is the open window whose
    /// DataContext is the given owner view model. A view model that has a <c>DialogResult</c>
    /// property closes its dialog by setting it; that value is what ShowDialog returns.
    /// </summary>
    public static class DialogManager
    {
        private const string DIALOG_RESULT_PROPERTY = "DialogResult";

        /// <summary>
        /// With a null view model the window keeps the DataContext it sets up itself.
        /// </summary>
        public static bool? ShowDialog<TWindow>(object ownerDataContext, object viewModel = null) where TWindow : Window, new()
        {
            var window = new TWindow();
            if (viewModel != null)
                window.DataContext = viewModel;

            Window owner = FindOwner(ownerDataContext, window);
            if (owner != null)
                window.Owner = owner;

            var notifier = window.DataContext as INotifyPropertyChanged;
            PropertyInfo resultProperty = notifier == null ? null : notifier.GetType().GetProperty(DIALOG_RESULT_PROPERTY, typeof(bool?));

            PropertyChangedEventHandler onPropertyChanged = (sender, e) =>
            {
                if (e.PropertyName != DIALOG_RESULT_PROPERTY)
                    return;

                var result = (bool?)resultProperty.GetValue(sender, null);
                // Setting Window.DialogResult closes the dialog; it is only allowed while it is shown.
                if (result.HasValue && window.IsVisible)
                    window.DialogResult = result;
            };

            if (resultProperty != null)
                notifier.PropertyChanged += onPropertyChanged;
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                if (resultProperty != null)
                    notifier.PropertyChanged -= onPropertyChanged;
            }
        }

        private static Window FindOwner(object ownerDataContext, Window dialog)
        {
            if (Application.Current == null)
                return null;

            var windows = Application.Current.Windows.OfType<Window>().Where(w => w != dialog && w.IsVisible).ToList();
            Window owner = null;
            if (ownerDataContext != null)
                owner = windows.FirstOrDefault(w => ReferenceEquals(w.DataContext, ownerDataContext));

            // A view model that has no window of its own gets the main window as owner.
            if (owner == null && Application.Current.MainWindow != null && Application.Current.MainWindow != dialog && Application.Current.MainWindow.IsVisible)
                owner = Application.Current.MainWindow;

            return owner;
        }
    }
}
