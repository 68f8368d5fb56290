using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Service;
using Xunit;

namespace RentaZaDAQami.Tests.App
{
    /// <summary>
    /// Licensing: the key check refuses what it must. The key table stays as the code has it; no
    /// key is made. (The trial itself lives in a LicensingService instance, whose view-model base
    /// class needs WPF at type initialisation, so it cannot be created under Mono.)
    /// </summary>
    public class LicensingTests
    {
        [Fact]
        public void KeysOfTheWrongShapeOrAlphabetAreRefused()
        {
            Assert.False(LicensingService.IsKeyValid(null));
            Assert.False(LicensingService.IsKeyValid(new[] { "ABCDE", "ABCDE", "ABCDE", "ABCDE" }));
            Assert.False(LicensingService.IsKeyValid(new[] { "ABCDE", "ABCDE", "ABCD", "ABCDE", "ABCDE" }));
            Assert.False(LicensingService.IsKeyValid(new[] { "ABCDE", "ABCDE", null, "ABCDE", "ABCDE" }));
            // I, O, 0 and 1 are not in the key alphabet.
            Assert.False(LicensingService.IsKeyValid(new[] { "ABCDE", "ABCDE", "ABCDE", "ABCDE", "ABCD1" }));
            Assert.False(LicensingService.IsKeyValid(new[] { "ABCDO", "ABCDE", "ABCDE", "ABCDE", "ABCDE" }));
        }

        [Fact]
        public void AKeyThatDoesNotMatchTheTableIsRefused()
        {
            Assert.False(LicensingService.IsKeyValid(new[] { "ABCDE", "FGHJK", "LMNPQ", "RSTUV", "WXYZ2" }));
            // Lower case is checked as upper case.
            Assert.False(LicensingService.IsKeyValid(new[] { "zzzzz", "zzzzz", "zzzzz", "zzzzz", "zzzzz" }));
        }
    }
}
