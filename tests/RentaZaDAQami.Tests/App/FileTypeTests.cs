using RentaZa.DAQami.Helpers;
using Xunit;

namespace RentaZaDAQami.Tests.App
{
    /// <summary>
    /// Job 1: the file types that drag-and-drop and the command line accept.
    /// </summary>
    public class FileTypeTests
    {
        [Fact]
        public void FileTypesFollowTheFileDialogExtensions()
        {
            Assert.True("/x/setup.AMICFG".IsConfigFile());
            Assert.True("/x/run.tdms".IsDataFile());
            Assert.True("/x/old.mcx".IsDataFile());
            Assert.True("/x/old.mcd".IsDataFile());
            Assert.False("/x/run.tdms_index".IsDataFile());
            Assert.False("/x/setup.amicfg".IsDataFile());
        }
    }
}
