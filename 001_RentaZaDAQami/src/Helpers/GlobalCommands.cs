/*
 * Registers application-wide Close and Help command handlers on every Window and works out, once
 * per process, which localized help folder to open. The help folder is chosen in the static
 * constructor from the current UI culture. After RegisterCommands has run, any window that raises
 * ApplicationCommands.Help gets a help page path built from an optional HelpParams argument, and
 * that path is opened through BrowserLauncher.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    /// Optional Help command parameter; Target names a page and Category names its subfolder under
    /// the help directory.
    /// </summary>
    public class HelpParams
    {
        public string Category { get; set; }
        public string Target { get; set; }
    }

    /// <summary>
    /// This class registers common commands so they can come from anywhere in the application, which allows pages to be loaded in a drawer
    /// without having to worry about wiring up commands.
    /// </summary>
    public static class GlobalCommands
    {
        private const string DEFAULT_HELP_TARGET = "DAQami start.htm";
        private static readonly string baseHelpDir;

        static GlobalCommands()
        {
            // Help lives in a "help" folder beside the executing assembly.
            baseHelpDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            baseHelpDir = System.IO.Path.Combine(baseHelpDir, "help");

            const string zh_CN = "zh_CN";
            const string zh_Generic = "zh";
            const string de = "de";
            const string en = "en";

            // The culture is read only once, at type initialization, so a later culture change
            // does not switch folders. Example: "de-AT" uses help\de if it exists, otherwise
            // help\en.
            if (System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith(de))
            {
                var newPath = System.IO.Path.Combine(baseHelpDir, de);
                if (System.IO.Directory.Exists(newPath))
                {
                    baseHelpDir = newPath;
                }
                else
                {
                    baseHelpDir = System.IO.Path.Combine(baseHelpDir, en);
                }
            }
            else if (System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith(zh_Generic))
            {
                var newPath = System.IO.Path.Combine(baseHelpDir, zh_CN);
                if (System.IO.Directory.Exists(newPath))
                {
                    baseHelpDir = newPath;
                }
                else
                {
                    baseHelpDir = System.IO.Path.Combine(baseHelpDir, en);
                }
            }
            else
            {
                baseHelpDir = System.IO.Path.Combine(baseHelpDir, en);
            }
        }

        public static void RegisterCommands()
        {
            var closeBinding = new CommandBinding(ApplicationCommands.Close, DoClose, CanClose);
            // A class binding on Window handles the command in every window, including those
            // created later.
            CommandManager.RegisterClassCommandBinding(typeof(Window), closeBinding);

            var openHelpBinding = new CommandBinding(ApplicationCommands.Help, DoOpenHelp, CanOpenHelp);
            CommandManager.RegisterClassCommandBinding(typeof(Window), openHelpBinding);
        }

        #region Command Handlers

        private static void CanClose(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private static void DoClose(object sender, ExecutedRoutedEventArgs e)
        {
            // Always closes the main window, whichever window raised the command.
            Application.Current.MainWindow.Close();
        }

        private static void CanOpenHelp(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private static void DoOpenHelp(object sender, ExecutedRoutedEventArgs e)
        {
            string category = null;
            string target = null;

            //Expected parameter type
            if(e.Parameter is HelpParams)
            {
                HelpParams param = e.Parameter as HelpParams;
                category = param.Category;
                target = param.Target;
            }

            // A category without a target page is dropped, so the default start page in the base
            // folder is opened instead.
            if (string.IsNullOrWhiteSpace(target))
            {
                category = null;
            }

            //Start by assuming base path.
            string helpFile = baseHelpDir;

            //If non-default category given, assume nested URL in that category
            if (!string.IsNullOrWhiteSpace(category))
            {
                // Example: Category "Channels" and Target "add.htm" give
                // baseHelpDir\Channels\add.htm.
                helpFile = Path.Combine(helpFile, category);
            }

            //If non-default target given, assume nested target page in category.
            if (!string.IsNullOrWhiteSpace(target))
            {
                helpFile = Path.Combine(helpFile, target);
            }
            else
            {
                //otherwise use DAQami start.htm in category
                helpFile = Path.Combine(helpFile, DEFAULT_HELP_TARGET);
            }

            //Try to open it, inform user of problem if exception thrown.
            BrowserLauncher.OpenURL(helpFile);
        }

        #endregion
    }
}
