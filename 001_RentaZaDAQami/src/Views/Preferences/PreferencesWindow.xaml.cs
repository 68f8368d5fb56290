namespace RentaZa.DAQami.Views.Preferences
{
    using System.Windows;

    /// <summary>
    /// Preferences dialog: categories on the left, the selected category's items on the right. The
    /// markup makes its own PreferencesWindowViewModel; its DialogResult closes the window.
    /// </summary>
    public partial class PreferencesWindow : Window
    {
        public PreferencesWindow()
        {
            InitializeComponent();
        }
    }
}
