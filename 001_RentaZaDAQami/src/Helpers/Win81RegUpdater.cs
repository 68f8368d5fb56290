using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    /// Checks attached data-acquisition devices for Windows 8.1 power-management registry settings
    /// and, with the user's consent, runs an external elevated updater to fix them.
    /// </summary>
    public static class Win81RegUpdater
    {
        /// <summary>
        /// One entry per product ID checked: interface count, whether the ResetOnResume flag
        /// applies, the hardware revision below which the firmware writes its own usbflags entry,
        /// and the name shown to the user.
        /// </summary>
        private static readonly IList<HidDeviceInfo> _hidDeviceInfo = new[]
        {
            new HidDeviceInfo(PID_MINILAB,        1, false, MAX_VERSION, "miniLAB 1008"),
            new HidDeviceInfo(PID_MINILAB_001,    1, false, MAX_VERSION, "miniLAB 1008-001"),
            new HidDeviceInfo(PID_MINILAB_002,    1, false, MAX_VERSION, "miniLAB 1008-002"),
            new HidDeviceInfo(PID_SWITCHANDSENSE, 1, true,  MAX_VERSION, "Switch and Sense 8/8"),
            new HidDeviceInfo(PID_1024LS,         1, true,  MAX_VERSION, "USB-1024LS"),
            new HidDeviceInfo(PID_1024HLS,        1, true,  MAX_VERSION, "USB-1024HLS"),
            new HidDeviceInfo(PID_1208LS,         1, true,  MAX_VERSION, "USB-1208LS"),
            new HidDeviceInfo(PID_1208FS,         4, true,  512,         "USB-1208FS"),
            new HidDeviceInfo(PID_1208FS_002,     4, true,  MAX_VERSION, "USB-1208FS-002"),
            new HidDeviceInfo(PID_1408FS,         4, true,  512,         "USB-1408FS"),
            new HidDeviceInfo(PID_1608FS,         7, true,  512,         "USB-1608FS"),
            new HidDeviceInfo(PID_1616FS,         7, true,  768,         "USB-1616FS"),
            new HidDeviceInfo(PID_3101,           1, true,  MAX_VERSION, "USB-3101"),
            new HidDeviceInfo(PID_3102,           1, true,  MAX_VERSION, "USB-3102"),
            new HidDeviceInfo(PID_3103,           1, true,  MAX_VERSION, "USB-3103"),
            new HidDeviceInfo(PID_3104,           1, true,  MAX_VERSION, "USB-3104"),
            new HidDeviceInfo(PID_3105,           1, true,  MAX_VERSION, "USB-3105"),
            new HidDeviceInfo(PID_3106,           1, true,  MAX_VERSION, "USB-3106"),
            new HidDeviceInfo(PID_3110,           1, true,  MAX_VERSION, "USB-3110"),
            new HidDeviceInfo(PID_3112,           1, true,  MAX_VERSION, "USB-3112"),
            new HidDeviceInfo(PID_3114,           1, true,  MAX_VERSION, "USB-3114"),
            new HidDeviceInfo(PID_5201,           2, false, MAX_VERSION, "USB-5201"),
            new HidDeviceInfo(PID_5203,           2, false, MAX_VERSION, "USB-5203"),
            new HidDeviceInfo(PID_DIO24_37,       1, true,  MAX_VERSION, "USB-DIO24/37"),
            new HidDeviceInfo(PID_DIO24H_37,      1, true,  MAX_VERSION, "USB-DIO24H/37"),
            new HidDeviceInfo(PID_DIO96H,         1, true,  MAX_VERSION, "USB-DIO96H"),
            new HidDeviceInfo(PID_DIO96H_50,      1, true,  MAX_VERSION, "USB-DIO96H/50"),
            new HidDeviceInfo(PID_1096HFS,        1, true,  MAX_VERSION, "USB-1096HFS"),
            new HidDeviceInfo(PID_ERB08,          1, true,  MAX_VERSION, "USB-ERB08"),
            new HidDeviceInfo(PID_ERB24,          1, true,  MAX_VERSION, "USB-ERB24"),
            new HidDeviceInfo(PID_PDISO8,         1, true,  MAX_VERSION, "USB-PDISO8"),
            new HidDeviceInfo(PID_PDISO8_40,      1, true,  MAX_VERSION, "USB-PDISO8/40"),
            new HidDeviceInfo(PID_SSR08,          1, true,  MAX_VERSION, "USB-SSR08"),
            new HidDeviceInfo(PID_SSR24,          1, true,  MAX_VERSION, "USB-SSR24"),
            new HidDeviceInfo(PID_TC,             1, false, MAX_VERSION, "USB-TC"),
            new HidDeviceInfo(PID_TEMP,           1, false, MAX_VERSION, "USB-TEMP"),
            new HidDeviceInfo(PID_TC_AI,          1, true,  MAX_VERSION, "USB-TC-AI"),
            new HidDeviceInfo(PID_TEMP_AI,        1, true,  MAX_VERSION, "USB-TEMP-AI"),
            new HidDeviceInfo(PID_4301,           2, true,  MAX_VERSION, "USB-4301"),
            new HidDeviceInfo(PID_4302,           2, true,  MAX_VERSION, "USB-4302"),
            new HidDeviceInfo(PID_4303,           2, true,  MAX_VERSION, "USB-4303"),
            new HidDeviceInfo(PID_4304,           2, true,  MAX_VERSION, "USB-4304")
        };

        private static void ApplyUpdate()
        {
            //Some HID devices won't wake from sleep on Windows 8.1, apply regs to make devices work.
            //The general idea of why everything is set to 1:
            //  -ResetOnResume
            //      Normally Windows just sends a request to the driver to “resume” the HID device when the system resumes.
            //      This results in certain conditions where the HID drivers will not come out of Power Save (PS) mode after the system wakes from sleep.
            //      For instance, if resetted is set and resetPS isn’t, the drivers can get into a state where packets can’t be put in the queue for some reason.
            //      In this case, the driver library will hang indefinitely.
            //  -Enhanced power managment
            //          Enhanced Power Management puts drivers to sleep individually when other drivers depend on the devices to remain awake.
            //      The HID devices don’t support Enhanced Power Management who want to view the drivers as sharable when it should be exclusive.

            //Get HIDUpdater EXE path
            RegistryKey uLKey;

            // The install key is looked up under Wow6432Node only from a 64-bit process, so a
            // 32-bit process sees the redirected view through the plain path.
            if(Environment.Is64BitProcess)
            {
                uLKey = Registry.LocalMachine.OpenSubKey(MCC_INSTALL_REG_KEY_64);
            }
            else
            {
                uLKey = Registry.LocalMachine.OpenSubKey(MCC_INSTALL_REG_KEY_32);
            }
            // Without the install key the updater cannot be located; DoWork catches this and ends
            // the application.
            if(uLKey == null) throw new InvalidOperationException();
            // A missing RootDir value throws NullReferenceException here, which DoWork also
            // catches.
            string path = Path.Combine(uLKey.GetValue("RootDir").ToString(), HID_UPDATER_EXE_PATH);

            //Run elevated process as admin (NOUI is a command line argument for the exe)
            ProcessStartInfo psi = new ProcessStartInfo(path);
            // The "runas" verb asks for elevation; if the user declines, Process.Start throws and
            // DoWork reports the failure.
            psi.Verb      = "runas";
            psi.Arguments = "NOUI";
            Process proc  = Process.Start(psi);
            // The call blocks until the updater finishes, so the success message is shown only
            // after it has run.
            proc.WaitForExit();
        }

        /// <summary>
        /// Returns the names of the attached HID devices that need to have their registry
        /// entries set differently than their default settings.
        /// </summary>
        private static IList<string> GetDevicesRequiringUpdate()
        {
            var ret = new List<string>();
            // Outside Windows 8.1 the list stays empty and DoWork never prompts.
            if(IsGreaterThanWindows8)
            {
                foreach(var info in _hidDeviceInfo)
                {
                    // A device whose PID has no Enum key is skipped, so only products that have
                    // been attached are listed.
                    if(CheckDevice(info))
                    {
                        ret.Add(info.Name);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Check the registry for a particular HID device to make sure its settings are expected
        /// </summary>
        private static bool CheckDevice(HidDeviceInfo info)
        {
            // For example, PID 0x0082 gives
            // "SYSTEM\CurrentControlSet\Enum\USB\VID_09A3&PID_0082\".
            string devName = String.Format("{0}VID_{1:X4}&PID_{2:X4}\\", ENUM_USB_PATH, MCC_USB_VID, info.Pid);
            RegistryKey key = Registry.LocalMachine.OpenSubKey(devName);
            if(key == null) return false;

            // Look at hardware revisions for this device.
            // Old versions of the firmware will try to set their own registry settings.
            // We need to make sure not to modify some of those since we can't detect see if we have old or new firmware now.
            foreach(var subKey in key.GetSubKeyNames())
            {
                RegistryKey subkey = key.OpenSubKey(subKey);
                // Any key that cannot be read counts as needing an update rather than being
                // skipped.
                if(subkey == null) return true;

                if(info.ResetOnResume)
                {
                    // Hardware rev to integer value
                    int hardwareID;
                    string[] idVal = subkey.GetValue("HardwareID") as string[];
                    if(idVal == null || idVal.Length < 1)
                    {
                        // With no HardwareID the revision is treated as newest, so the usbflags
                        // check below is skipped.
                        hardwareID = int.MaxValue;
                    }
                    else
                    {
                        // The revision is the four hex digits after "REV_"; the length test
                        // ensures they are all present.
                        int revIdx = idVal[0].IndexOf("REV_");
                        if(revIdx >= 0 && idVal[0].Length >= (revIdx + 8))
                        {
                            // For example, "...REV_0100" yields 0x100 = 256, under the 512 limit
                            // of the USB-1208FS. If parsing fails, TryParse leaves 0, which counts
                            // as an old revision.
                            string hardwareIDStr = idVal[0].Substring(revIdx + 4, 4);
                            int.TryParse(
                                hardwareIDStr,
                                NumberStyles.HexNumber,
                                CultureInfo.CurrentCulture.NumberFormat,
                                out hardwareID);
                        }
                        else
                        {
                            hardwareID = Int32.MaxValue; // corrupted registry?
                        }
                    }

                    // Older revisions modify registry on their own
                    if(hardwareID < info.MaxOldVersion)
                    {
                        //This is the expected path if the driver has modified the registry on its own
                        string usbFlagsName = $"{USB_FLAGS_PATH}{MCC_USB_VID:X4}{info.Pid:X4}{hardwareID:X4}";
                        RegistryKey usbFlagsKey = Registry.LocalMachine.OpenSubKey(usbFlagsName);
                        if(usbFlagsKey == null) return true;

                        var val1 = usbFlagsKey.GetValue("ResetOnResume") as byte[];
                        if(val1 == null) return true; // didn't find what we're looking for.
                        // The value must start with bytes 1 then 0; any other value, or fewer than
                        // two bytes (which throws), fails the check.
                        if(val1[0] != 1 || val1[1] != 0) return true;
                    }
                }

                // Just need to check
                if(info.NumInterfaces < 2)
                {
                    // Single-interface devices keep EnhancedPowerManagementEnabled in the device's
                    // own "Device Parameters".
                    RegistryKey dpKey = subkey.OpenSubKey("Device Parameters");
                    if(dpKey == null) return true;
                    var val2 = dpKey.GetValue("EnhancedPowerManagementEnabled") as int?;
                    // Only an explicit 0 passes; an absent or non-integer value means the device
                    // needs an update.
                    if(val2 == 0) continue;
                    return true;
                }

                // Check each interface
                string key3Base = subkey.GetValue("ParentIdPrefix") as string;
                if(key3Base == null) return true;
                for(int i = 0; i < info.NumInterfaces; ++i)
                {
                    // Multi-interface devices are checked on each MI_xx child key, found through
                    // the parent's ParentIdPrefix. For example, interface 1 gives
                    // "...&MI_01\<prefix>&0001\Device Parameters".
                    string key4 = $"{ENUM_USB_PATH}VID_{MCC_USB_VID:X4}&PID_{info.Pid:X4}&MI_{i:D2}\\{key3Base}&{i:D4}\\Device Parameters";
                    RegistryKey dpKey = Registry.LocalMachine.OpenSubKey(key4);
                    if(dpKey == null) return true;

                    var val2 = dpKey.GetValue("EnhancedPowerManagementEnabled") as int?;
                    if(val2 != 0) return true;
                }
            }

            // Reached only when every hardware instance passed all checks.
            return false;
        }

        // Only need to set Win 8.1 registry entries
        private static bool IsGreaterThanWindows8
        {
            get
            {
                Version OSVer = Environment.OSVersion.Version;
                // Windows 8.1 can report 6.2 to programs without a compatibility manifest, so the
                // registry CurrentVersion value decides.
                if(OSVer.Major == 6 && OSVer.Minor == 2)
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(WIN_VERSION_KEY);
                    if(key != null)
                    {
                        var csdKey = key.GetValue("CurrentVersion").ToString();
                        // The parse uses the invariant culture, so "6.3" reads the same under any
                        // user culture; a value that fails to parse returns false.
                        if(Double.TryParse(csdKey, NumberStyles.Float, CultureInfo.InvariantCulture, out double version))
                        {
                            if(version >= WIN8PT1VER)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Fixed description of one supported device type; values never change after construction.
        /// </summary>
        class HidDeviceInfo
        {
            public HidDeviceInfo(int pid, int nInterfaces, bool resetOnResume, int maxOldVersion, string name)
            {
                Pid = pid;
                NumInterfaces = nInterfaces;
                ResetOnResume = resetOnResume;
                MaxOldVersion = maxOldVersion;
                Name = name;
            }

            public int Pid { get; private set; }
            public int NumInterfaces { get; private set; }
            public bool ResetOnResume { get; private set; }
            /// <summary>
            /// Revisions strictly below this value count as old firmware; MAX_VERSION effectively
            /// treats every revision as old.
            /// </summary>
            public int MaxOldVersion { get; private set; }
            public string Name { get; private set; }
        }

        /// <summary>
        /// Do our main work, return false if we need to exit the application.
        /// </summary>
        public static bool DoWork()
        {
            var devicesNeedingUpdate = GetDevicesRequiringUpdate();

            if(devicesNeedingUpdate.Count > 0)
            {
                //Prompt to update
                StringBuilder sb = new StringBuilder();
                sb.AppendLine();
                foreach(string s in devicesNeedingUpdate)
                {
                    sb.AppendLine();
                    sb.Append(s);
                }
                sb.AppendLine();
                sb.AppendLine();
                // The device list is inserted into the localized message, with blank lines before
                // and after it.
                if(MessageBoxResult.Yes == DAQamiMessageBox.Show(
                       String.Format(LocalizedLabels.RequiresWin81HIDFix, sb.ToString()),
                       LocalizedLabels.Warning,
                       MessageBoxButton.YesNo,
                       MessageBoxImage.Warning))
                {
                    try
                    {
                        ApplyUpdate();
                        DAQamiMessageBox.Show(LocalizedLabels.Win81HIDFixCompletedSuccessfully,
                                              LocalizedLabels.Success,
                                              MessageBoxButton.OK,
                                              MessageBoxImage.Asterisk);
                        //Don't need to restart, there are no registry keys to update, just at enumeration time
                    }
                    catch(Exception e)
                    {
                        // Any exception, including a refused elevation or a missing install key,
                        // ends up here.
                        ErrorDialog.Show(LocalizedErrorMessages.Error_UnableToRunWin81RegUpdater + e.Message);
                        //Our application is hosed.
                        return false;
                    }
                }
                else
                {
                    return false;
                }

            }

            return true;
        }

        #region Constants
        /// <summary>
        /// Compared with the registry CurrentVersion value, not Environment.OSVersion.
        /// </summary>
        private const double WIN8PT1VER                 = 6.3;
        private const int    MCC_USB_VID                = 0x9A3;
        private const string MCC_INSTALL_REG_KEY_32     = @"SOFTWARE\Universal Library";
        private const string MCC_INSTALL_REG_KEY_64     = @"SOFTWARE\Wow6432Node\Universal Library";
        private const string HID_UPDATER_EXE_PATH       = "HIDRegUpdater.exe";
        private const string ENUM_USB_PATH              = @"SYSTEM\CurrentControlSet\Enum\USB\";
        private const string USB_FLAGS_PATH             = @"SYSTEM\CurrentControlSet\Control\usbflags\";
        private const string WIN_VERSION_KEY            = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const int    PID_MINILAB                = 0x0075;
        private const int    PID_MINILAB_001            = 0x0087;
        private const int    PID_MINILAB_002            = 0x00E2;
        private const int    PID_SWITCHANDSENSE         = 0x0084;
        private const int    PID_1024LS                 = 0x0076;
        private const int    PID_1024HLS                = 0x007F;
        private const int    PID_1208LS                 = 0x007A;
        private const int    PID_1208FS                 = 0x0082;
        private const int    PID_1208FS_002             = 0x00F8;
        private const int    PID_1408FS                 = 0x00A1;
        private const int    PID_1608FS                 = 0x007D;
        private const int    PID_1616FS                 = 0x0081;
        private const int    PID_3101                   = 0x009A;
        private const int    PID_3102                   = 0x009B;
        private const int    PID_3103                   = 0x009C;
        private const int    PID_3104                   = 0x009D;
        private const int    PID_3105                   = 0x009E;
        private const int    PID_3106                   = 0x009F;
        private const int    PID_3110                   = 0x00A2;
        private const int    PID_3112                   = 0x00A3;
        private const int    PID_3114                   = 0x00A4;
        private const int    PID_5201                   = 0x00AF;
        private const int    PID_5203                   = 0x00B0;
        private const int    PID_DIO24_37               = 0x0093;
        private const int    PID_DIO24H_37              = 0x0094;
        private const int    PID_DIO96H                 = 0x0092;
        private const int    PID_DIO96H_50              = 0x0095;
        private const int    PID_1096HFS                = 0x0083;
        private const int    PID_ERB08                  = 0x008B;
        private const int    PID_ERB24                  = 0x008A;
        private const int    PID_PDISO8                 = 0x008C;
        private const int    PID_PDISO8_40              = 0x0096;
        private const int    PID_SSR08                  = 0x0086;
        private const int    PID_SSR24                  = 0x0085;
        private const int    PID_TC                     = 0x0090;
        private const int    PID_TEMP                   = 0x008D;
        private const int    PID_TC_AI                  = 0x00BB;
        private const int    PID_TEMP_AI                = 0x00BC;
        private const int    PID_4301                   = 0x00AE;
        private const int    PID_4302                   = 0x00B8;
        private const int    PID_4303                   = 0x00B9;
        private const int    PID_4304                   = 0x00BA;
        /// <summary>
        /// Largest four-digit hex revision, used as the "always old firmware" limit.
        /// </summary>
        private const int    MAX_VERSION                = 0xFFFF;
        #endregion
    }
}
