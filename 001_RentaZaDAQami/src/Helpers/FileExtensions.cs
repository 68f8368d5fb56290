using System;
using System.IO;

namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    /// Tells configuration and data files apart by the extensions the file dialogs offer:
    /// .amicfg for configurations; .tdms and the legacy .mcx and .mcd for data. Case is ignored.
    /// </summary>
    public static class FileExtensions
    {
        public static bool IsConfigFile(this string path)
        {
            return HasExtension(path, ".amicfg");
        }

        public static bool IsDataFile(this string path)
        {
            return HasExtension(path, ".tdms") || HasExtension(path, ".mcx") || HasExtension(path, ".mcd");
        }

        private static bool HasExtension(string path, string extension)
        {
            return string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase);
        }
    }
}
