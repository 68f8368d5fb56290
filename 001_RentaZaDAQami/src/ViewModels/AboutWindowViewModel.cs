using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Hal;
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace RentaZa.DAQami.ViewModels
{
    public class AboutWindowViewModel : ViewModel
    {
        string _driverVersionInfo;
        HalBase _hal;

        public AboutWindowViewModel(HalBase hal)
        {
            _hal = hal;

            // The summary is built here and nowhere else, so it is filled in before any binding
            // reads it and is not rebuilt later.
            UpdateDriverVersionInfo();
        }

        public string CopyrightText
        {
            get { return RentaZa.DAQami.Helpers.Util.GetAssemblyProperty<AssemblyCopyrightAttribute>().Copyright; }
        }

        public string DriverVersionInfo
        {
            get { return _driverVersionInfo; }
            private set
            {
                if (_driverVersionInfo != value)
                {
                    _driverVersionInfo = value;

                    OnPropertyChanged(() => DriverVersionInfo);
                }
            }
        }

        public string ProductName
        {
            get { return RentaZa.DAQami.Helpers.Util.GetAssemblyProperty<AssemblyProductAttribute>().Product; }
        }

        public string VersionText
        {
            get
            {
                string version = RentaZa.DAQami.Helpers.Util.GetAssemblyProperty<AssemblyInformationalVersionAttribute>().InformationalVersion;

                return LocalizedResources.LocalizedLabels.Version + ": " + version;
            }
        }

        internal void OpenURL(string url)
        {
            BrowserLauncher.OpenURL(url);
        }

        private void UpdateDriverVersionInfo()
        {
            StringBuilder sb = new StringBuilder();

            // Writes one entry per plugin: its name, a space, the localized Version label, a colon
            // and the driver version. Two plugins give two such lines, and no plugins give an
            // empty string.
            foreach (HalPlugin plugin in _hal.Plugins)
            {
                sb.Append(plugin.Name);
                sb.Append(" ");
                sb.Append(LocalizedResources.LocalizedLabels.Version);
                sb.Append(": ");
                sb.Append(plugin.DriverVersion);

                // Skipping the last plugin keeps a line break from trailing the final entry.
                if (plugin != _hal.Plugins.Last())
                {
                    sb.AppendLine();
                }
            }

            DriverVersionInfo = sb.ToString();
        }
    }
}
