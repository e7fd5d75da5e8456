using BelroZa_ConsoleGUI;
using GarvaRa.Methods;
using Xunit;

namespace IxlebexCA.Tests
{
    /// <summary>
    /// GardeLin's rules that run without WPF.
    /// </summary>
    public class GuiTests
    {
        [Fact]
        public void LanguageSelectorFollowsTheComboBoxOrderBothWays()
        {
            Assert.Equal(0, Utilities.language_selector("it-IT"));
            Assert.Equal(5, Utilities.language_selector("de-DE"));
            Assert.Equal(1, Utilities.language_selector(""));
            Assert.Equal("pt-BR", Utilities.language_selector(4));
            Assert.Equal("en-US", Utilities.language_selector(-1));
        }

        [Fact]
        public void MacAddressIsWrittenInPairs()
        {
            Assert.Equal("00:11:22:AA:BB:CC", Utilities.MacAddressFormatter("001122AABBCC"));
        }

        [Fact]
        public void LicenseAndWorkgroupMustBothBeGiven()
        {
            Assert.True(RegisterPC.CheckLicense_WG("LICENSE-1", "Office"));
            Assert.False(RegisterPC.CheckLicense_WG("LICENSE-1", " "));
            Assert.False(RegisterPC.CheckLicense_WG("", "Office"));
            Assert.False(RegisterPC.CheckLicense_WG(new string('L', 33), "Office"));
        }
    }
}
