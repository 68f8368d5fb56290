/*
 * Shows a modal, template-styled message box that imitates the standard WPF MessageBox and returns
 * a MessageBoxResult. The public Show overloads narrow down to the six-argument one. That overload
 * creates a Window on the UI thread, puts a DAQamiMessageBox in it as content, and blocks in
 * ShowDialog. OnApplyTemplate finds the four button parts, sets which ones are visible, and marks
 * the cancel and default buttons. Each button's click handler stores its result in _result and
 * closes the window, after which Show reads the result back.
 */
namespace RentaZa.DAQami.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    using RentaZa.DAQami.Helpers;


    public class DAQamiMessageBox : Control
    {
        #region Fields

        /// <summary>
        /// Backing stores for the Text, WindowStyle and ImageSource wrapper properties near the end
        /// of the class.
        /// </summary>
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty WindowStyleProperty;
        public static readonly DependencyProperty ImageSourceProperty;

        /// <summary>
        /// Host window that owns this control; button handlers close it and OnWindowStyleChanged
        /// restyles it.
        /// </summary>
        private Window _window;
        /// <summary>
        /// The four buttons are looked up from the template in OnApplyTemplate, so they stay null
        /// until the template is applied.
        /// </summary>
        private Button _okButton;
        private Button _yesButton;
        private Button _noButton;
        private Button _cancelButton;

        private MessageBoxButton _button;
        private MessageBoxResult _defaultResult;
        /// <summary>
        /// Starts at MessageBoxResult.None, the enum's zero value, and changes only when a button
        /// is clicked; None after ShowDialog means the window was closed some other way.
        /// </summary>
        private MessageBoxResult _result;

        #endregion Fields


        #region Constructors

        static DAQamiMessageBox()
        {
            TextProperty =
                DependencyProperty.Register("Text",
                typeof(String),
                typeof(DAQamiMessageBox));

            WindowStyleProperty =
                DependencyProperty.Register("WindowStyle",
                typeof(Style),
                typeof(DAQamiMessageBox),
                new FrameworkPropertyMetadata(OnWindowStyleChanged));

            ImageSourceProperty =
                DependencyProperty.Register("ImageSource",
                typeof(ImageSource),
                typeof(DAQamiMessageBox));

            // Points the default style key at this type so WPF looks up its theme style, which
            // must supply the PART_ button template.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(DAQamiMessageBox),
                new FrameworkPropertyMetadata(typeof(DAQamiMessageBox)));
        }


        /// <summary>
        /// Private so instances are built only through Show, which supplies the host window and the
        /// button set.
        /// </summary>
        private DAQamiMessageBox(Window window, MessageBoxButton button, MessageBoxResult defaultResult)
        {
            // Keeps the control itself out of the tab order so Tab moves only between its buttons.
            this.IsTabStop = false;

            _window = window;
            _window.Style = this.WindowStyle;

            _button = button;
            _defaultResult = defaultResult;
        }

        #endregion Constructors


        #region Methods

        // Show (and analogues)

        /// <summary>
        /// Displays a message box with a default result depending on the value of button.
        /// </summary>
        public static MessageBoxResult Show(String message, String caption, MessageBoxButton button, MessageBoxImage icon)
        {
            // OK and OKCancel default to OK, YesNo and YesNoCancel default to Yes, and any other
            // value defaults to None, which leaves no default button.
            MessageBoxResult defaultResult;
            switch (button)
            {
                case MessageBoxButton.OK:
                    defaultResult = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    defaultResult = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.YesNo:
                    defaultResult = MessageBoxResult.Yes;
                    break;
                case MessageBoxButton.YesNoCancel:
                    defaultResult = MessageBoxResult.Yes;
                    break;
                default:
                    defaultResult = MessageBoxResult.None;
                    break;
            }

            return DAQamiMessageBox.Show(message, caption, button, icon, defaultResult);
        }

        /// <summary>
        /// Display a message box within the main window.
        /// </summary>
        public static MessageBoxResult Show(String message, String caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            // Stays null when there is no Application, so the dialog opens without an owner.
            Window owner = null;
            Application app = Application.Current;

            if (app != null)
            {
                // The owner is read after this call returns, so this relies on the delegate having
                // finished by then.
                Util.InvokeOnUIThread(() =>
                {
                    owner = app.MainWindow;
                }, DispatcherPriority.Send);
            }

            return DAQamiMessageBox.Show(message, caption, button, icon, defaultResult, owner);
        }

        public static MessageBoxResult Show(String message, String caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, Window owner)
        {
            MessageBoxResult result = MessageBoxResult.None;

            Util.InvokeOnUIThread(() =>
            {
                Window window;

                // Only YesNo uses DisabledCloseButtonWindow; every other button set uses a plain
                // Window.
                if (button == MessageBoxButton.YesNo)
                    window = new DisabledCloseButtonWindow();
                else
                    window = new Window();

                window.Title = caption;
                window.Owner = owner;

                // The window must be created before the control, because the constructor copies
                // WindowStyle onto it.
                DAQamiMessageBox mb = new DAQamiMessageBox(window, button, defaultResult);

                // message must be non-null, because ReplaceNewlineChars calls Replace on it.
                mb.Text = ReplaceNewlineChars(message);
                mb.ImageSource = GetIconSource(icon);

                // Focus can only be set once the template is applied and the window is loaded, so
                // it is deferred to OnWindowLoaded.
                window.Loaded += mb.OnWindowLoaded;

                window.Content = mb;
                
                // Blocks until a button handler or the title bar closes the window; only after
                // that is _result final.
                window.ShowDialog();

                result = mb._result;
            }, DispatcherPriority.Send);

            // Always return a result, even if the user closes the window without clicking a button.
            if (result == MessageBoxResult.None)
                return GetCloseButtonResult(button);

            // Example: for OKCancel, clicking Cancel gives Cancel, and closing from the title bar
            // also gives Cancel through GetCloseButtonResult.
            return result;
        }

        /// <summary>
        /// Maps a close without a button click to a result. OK gives OK, and every other value,
        /// YesNo included, falls through to Cancel.
        /// </summary>
        private static MessageBoxResult GetCloseButtonResult(MessageBoxButton button)
        {
            switch (button)
            {
                case MessageBoxButton.OK:
                    return MessageBoxResult.OK;

                case MessageBoxButton.OKCancel:
                case MessageBoxButton.YesNoCancel:
                default:
                    return MessageBoxResult.Cancel;
            }
        }

        /// <summary>
        /// GetButtonForResult returns null for None, so there may be no button to focus.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            Button buttonToFocus = GetButtonForResult(_defaultResult);

            if (buttonToFocus != null)
                buttonToFocus.Focus();
        }

        /// <summary>
        /// Turns literal backslash escape sequences, not real control characters, into
        /// Environment.NewLine. The two-character \r\n form is replaced first; otherwise its \n
        /// part would be matched alone and leave a stray \r. Example: "a\r\nb" typed literally
        /// becomes "a", a newline, then "b".
        /// </summary>
        private static string ReplaceNewlineChars(string str)
        {
            string result = str.Replace(@"\r\n", Environment.NewLine);
            result = result.Replace(@"\n", Environment.NewLine);
            return result;
        }
        
        /// <summary>
        /// Asterisk, Exclamation and Hand share values with Information, Warning and Error/Stop, so
        /// those icons map to the same images.
        /// </summary>
        private static ImageSource GetIconSource(MessageBoxImage icon)
        {
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            switch (icon)
            {
                case MessageBoxImage.Asterisk:
                    bi.UriSource = new Uri("pack://application:,,,/DAQami;component/Images/Icons/Information48.png");
                    break;
                case MessageBoxImage.Exclamation:
                    bi.UriSource = new Uri("pack://application:,,,/DAQami;component/Images/Icons/Warning48.png");
                    break;
                case MessageBoxImage.Hand:
                    bi.UriSource = new Uri("pack://application:,,,/DAQami;component/Images/Icons/Error48.png");
                    break;
                case MessageBoxImage.Question:
                    bi.UriSource = new Uri("pack://application:,,,/DAQami;component/Images/Icons/Question48.png");
                    break;
                case MessageBoxImage.None:
                default:
                    // Returns before EndInit, so no image is produced for None or unknown values.
                    return null;
            }
            bi.EndInit();

            return bi;
        }

        /// <summary>
        /// The template must provide all four PART_ buttons; the fields are dereferenced below
        /// without a null check.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _okButton = (Button)this.GetTemplateChild("PART_OkButton");
            _yesButton = (Button)this.GetTemplateChild("PART_YesButton");
            _noButton = (Button)this.GetTemplateChild("PART_NoButton");
            _cancelButton = (Button)this.GetTemplateChild("PART_CancelButton");

            // An IsCancel button is clicked by the Escape key. YesNo marks none, so Escape does
            // not pick a result there.
            switch (_button)
            {
                case MessageBoxButton.OK:
                    _okButton.IsCancel = true;
                    break;

                case MessageBoxButton.OKCancel:
                case MessageBoxButton.YesNoCancel:
                    _cancelButton.IsCancel = true;
                    break;

                case MessageBoxButton.YesNo:
                    break;
            }

            // Runs after the parts are fetched; before that, the null guard in
            // UpdateButtonVisibility makes it do nothing.
            UpdateButtonVisibility();

            // Set the default button.
            Button defaultButton = GetButtonForResult(_defaultResult);

            // The IsDefault button is clicked by Enter; when the result is None, no button is
            // marked default.
            if (defaultButton != null)
                defaultButton.IsDefault = true;

            _okButton.Click += OnOkButtonClick;
            _yesButton.Click += OnYesButtonClick;
            _noButton.Click += OnNoButtonClick;
            _cancelButton.Click += OnCancelButtonClick;
        }

        /// <summary>
        /// Shows exactly the buttons that belong to _button and collapses the rest; unknown values
        /// hide all four.
        /// </summary>
        private void UpdateButtonVisibility()
        {
            if (_okButton == null ||
                _yesButton == null ||
                _noButton == null ||
                _cancelButton == null)
            {
                return;
            }

            switch (_button)
            {
                case MessageBoxButton.OK:
                    _okButton.Visibility = Visibility.Visible;
                    _yesButton.Visibility = Visibility.Collapsed;
                    _noButton.Visibility = Visibility.Collapsed;
                    _cancelButton.Visibility = Visibility.Collapsed;
                    break;

                case MessageBoxButton.OKCancel:
                    _okButton.Visibility = Visibility.Visible;
                    _yesButton.Visibility = Visibility.Collapsed;
                    _noButton.Visibility = Visibility.Collapsed;
                    _cancelButton.Visibility = Visibility.Visible;
                    break;

                case MessageBoxButton.YesNo:
                    _okButton.Visibility = Visibility.Collapsed;
                    _yesButton.Visibility = Visibility.Visible;
                    _noButton.Visibility = Visibility.Visible;
                    _cancelButton.Visibility = Visibility.Collapsed;
                    break;

                case MessageBoxButton.YesNoCancel:
                    _okButton.Visibility = Visibility.Collapsed;
                    _yesButton.Visibility = Visibility.Visible;
                    _noButton.Visibility = Visibility.Visible;
                    _cancelButton.Visibility = Visibility.Visible;
                    break;

                default:
                    _okButton.Visibility = Visibility.Collapsed;
                    _yesButton.Visibility = Visibility.Collapsed;
                    _noButton.Visibility = Visibility.Collapsed;
                    _cancelButton.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Returns null when the template has not been applied yet or the result is None.
        /// </summary>
        private Button GetButtonForResult(MessageBoxResult result)
        {
            switch (result)
            {
                case MessageBoxResult.Cancel: return _cancelButton;
                case MessageBoxResult.No: return _noButton;
                case MessageBoxResult.OK: return _okButton;
                case MessageBoxResult.Yes: return _yesButton;
                case MessageBoxResult.None: default: return null;
            }
        }
        
        // Event handlers

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // The result is stored before Close so that Show can read it once ShowDialog returns;
            // the other three handlers follow the same order.
            _result = MessageBoxResult.OK;
            _window.Close();
        }

        private void OnYesButtonClick(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.Yes;
            _window.Close();
        }

        private void OnNoButtonClick(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.No;
            _window.Close();
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.Cancel;
            _window.Close();
        }

        #endregion Methods


        #region Properties

        public String Text
        {
            get { return (String)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        public Style WindowStyle
        {
            get { return (Style)this.GetValue(WindowStyleProperty); }
            set { this.SetValue(WindowStyleProperty, value); }
        }
        /// <summary>
        /// Copies a changed style onto the host window, keeping the window in step with later
        /// changes after the one-time copy in the constructor.
        /// </summary>
        private static void OnWindowStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DAQamiMessageBox messageBox = (DAQamiMessageBox)d;
            // Assumes _window is already set; the constructor assigns it as its first step.
            messageBox._window.Style = (Style)e.NewValue;
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)this.GetValue(ImageSourceProperty); }
            set { this.SetValue(ImageSourceProperty, value); }
        }

        #endregion Properties
    }
}
