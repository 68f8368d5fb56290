/*
 * Starts the DAQami desktop application as a single instance, builds its hardware layer, services
 * and main window, and sends any failure to one error dialog. Main goes on only when this process
 * is the first instance. Later launches hand their arguments to SignalExternalCommandLineArgs,
 * which passes them to the main window's view model on the UI thread. The constructor creates the
 * HalBase with the UL plugin, stores the shared ServiceContainer in the static Services field and
 * shows the main window before Run starts the message loop.
 */
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.Views;
using Microsoft.Shell;
using System;
using System.Collections.Generic;
using System.Windows;

namespace RentaZa.DAQami {
	public partial class App : Application, ISingleInstanceApp {
        #region Class Constants -------------------------------------------------------------------
        private const string DAQAMI_SPLASH_IMAGE = "/Images/Dami-splash9.jpg";
        /// <summary>
        /// The same key on every launch lets a second process find the first one and forward its
        /// arguments instead of starting.
        /// </summary>
        private static readonly string UNIQUE_ID = new Guid("41E45F54-DFDE-46E5-B34E-25F01F317EB8").ToString();
        #endregion


        #region Class Variables -------------------------------------------------------------------
        public static bool UnhandledExceptionOccurred = false;
        #endregion


        #region Instance Variables ----------------------------------------------------------------
        public static ServiceContainer Services;
        #endregion


        #region Methods ---------------------------------------------------------------------------
        [STAThread]
        public static void Main(string[] args) {
            if (SingleInstance<App>.InitializeAsFirstInstance(UNIQUE_ID)) {
                var splash = new SplashScreen(DAQAMI_SPLASH_IMAGE);
                // Passing true makes the splash close by itself once the application has loaded.
                splash.Show(true);

                var application = new App();
                application.Run();

                // Services was set in the constructor, which runs before Run. A dispatcher
                // exception also reaches this point, because Shutdown makes Run return.
                Services.Dispose();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
            }
        }


        public bool SignalExternalCommandLineArgs(IList<string> args) {
            var mwvm = MainWindow.DataContext as MainWindowViewModel;
            if (mwvm != null) {
                Util.InvokeOnUIThread(() => mwvm.HandleArgs(args), System.Windows.Threading.DispatcherPriority.Send);
            }
            return true;
        }


        static App() {
            InitializeLanguages();
        }


        private static void InitializeLanguages() {
        }


        public App() {
            // Early load needed as some UI elements are actioned prior to window initialization
            InitializeComponent();
            // This makes the style keyed by the Window type in the application resources the
            // default for every window. FindResource throws if that key is missing.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata { DefaultValue = this.FindResource(typeof(Window)) });

            GlobalCommands.RegisterCommands();

            // Initialize HAL plugins
            var hal = new HalBase(
                new HalPlugin[] { new ULPlugin() });

            Services = new ServiceContainer(hal);

            var win = new MainWindow();

            var vm = new MainWindowViewModel(hal);
            // GetCommandLineArgs includes the executable path as its first element, unlike the
            // args passed to Main.
            vm.HandleArgs(Environment.GetCommandLineArgs());
            win.DataContext = vm;

            win.Show();

            // Define UI Unhandled Exception Handling
            Application.Current.DispatcherUnhandledException += OnCurrentDispatcherUnhandledException;

            // Define Non-UI Unhandled Exception Handling
            AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
        }


        private void OnCurrentDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            ShowAndLogUnhandledExceptions(e.Exception);
            e.Handled = true;
            this.Shutdown(-1);
        }


        private void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e) {
            Util.InvokeOnUIThread(() => ShowAndLogUnhandledExceptions(e.ExceptionObject as Exception), System.Windows.Threading.DispatcherPriority.Send);

            // Clean up services
            Services.Dispose();
            // Exit program
            System.Environment.Exit(-1);
        }


        private void ShowAndLogUnhandledExceptions(Exception e) {
            App.UnhandledExceptionOccurred = true;
            DialogManager.ShowDialog<UnhandledExceptionNotification>(Application.Current.MainWindow.DataContext, new UnhandledExceptionNotificationViewModel(e));
        }
        #endregion
    }
}
