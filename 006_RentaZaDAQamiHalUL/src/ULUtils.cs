using Microsoft.Win32;
using System;
using RentaZa.DAQami.Hal.UL.Interop;
using RentaZa.DAQami.Hal.Enums;

namespace RentaZa.DAQami.Hal.UL
{
    /// <summary>
    /// Static helpers over the UlApi interop layer for the analog input channel mode and the
    /// library's install folder.
    /// </summary>
    public static class ULUtils
    {
        /// <summary>
        /// Use if there is a need to call to dll directly during app runtime. In this case the RootDir registry
        /// might be incorrect due to the new UL APIs.
        /// </summary>
        private static string _ulPath;
        /// <summary>
        /// Reads the board-level analog input mode for boardNum and maps it onto the HAL
        /// ChannelMode enum; a value the driver returns that is neither differential nor
        /// single-ended raises InvalidOperationException.
        /// </summary>
        public static ChannelMode GetAiChannelMode(int boardNum)
        {
            // Board info query with device index 0 and config item BIADCFG; the same item is
            // written by SetAiChannelMode, so both must change together.
            UlApi.EnumChannelMode mode = UlApi.GetConfigEnum<UlApi.EnumChannelMode>(UlApi.InfoType.BOARDINFO, boardNum, 0, UlApi.ConfigItem.BIADCFG);
            switch (mode)
            {
                case UlApi.EnumChannelMode.differential:
                    return ChannelMode.Differential;
                case UlApi.EnumChannelMode.singleEnded:
                    return ChannelMode.SingleEnded;
                default:
                    throw new InvalidOperationException("Unknown channel mode");
            }
        }

        /// <summary>
        /// Inverse of GetAiChannelMode: maps ChannelMode to the driver enum before writing, so an
        /// unmapped ChannelMode value throws before anything reaches the board.
        /// </summary>
        public static void SetAiChannelMode(int boardNum, ChannelMode mode)
        {
            UlApi.EnumChannelMode configMode;
            switch (mode)
            {
                case ChannelMode.Differential:
                    configMode = UlApi.EnumChannelMode.differential;
                    break;
                case ChannelMode.SingleEnded:
                    configMode = UlApi.EnumChannelMode.singleEnded;
                    break;
                default:
                    throw new InvalidOperationException("Unknown channel mode");
            }
            // Writes config item BIADCFG on device 0, the item GetAiChannelMode reads back.
            UlApi.SetConfigEnum<UlApi.EnumChannelMode>(UlApi.InfoType.BOARDINFO, boardNum, 0, UlApi.ConfigItem.BIADCFG, configMode);
        }

        /// <summary>
        /// Returns the library root folder, caching the first non-empty result; while nothing is
        /// cached, every call queries the registry again.
        /// </summary>
        public static string GetULPath()
        {
            // Null and empty are both treated as not yet found, so a missing key does not stick
            // and is retried on the next call.
            if (string.IsNullOrEmpty(_ulPath))
            {
                RegistryKey localKey;
                // A 64-bit OS stores the key under Wow6432Node, so the 64-bit test picks the
                // branch path instead of relying on registry redirection.
                if (Environment.Is64BitOperatingSystem)
                {
                    localKey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Universal Library");
                }
                else
                {
                    localKey = Registry.LocalMachine.OpenSubKey(@"Software\Universal Library");
                }
                // If the key is missing, _ulPath stays unset and the method returns null.
                if (localKey != null)
                {
                    // ToString is called directly on GetValue, so a key present without RootDir
                    // throws NullReferenceException instead of returning null.
                    _ulPath = localKey.GetValue("RootDir").ToString();
                }
            }
            return _ulPath;
        }
    }
}
