/*
 * Exercises actions behind the main window's menus against the shared server: forcing the terminal
 * data and resource sync, and switching the program language. The constructor resets all tables
 * first.
 */
using System.Globalization;
using Garverio.LaserSol.Properties;
using Xunit;

namespace Garverio.LaserSol.Tests
{
    /// <summary>What the main window's menus call.</summary>
    [Collection("Hotel")]
    public class MainWindowTests
    {
        public MainWindowTests(HotelFixture hotel)
        {
            hotel.ResetTables();
        }

        [Fact]
        public void ForcedUpdateMakesTheNextPowerOnSyncAgain()
        {
            // Handheld 1003 is powered on once to let it sync. The second power-on shows neither
            // sync form, and both forms come back only after the two checksums are reset.
            Terminals.Ended(Terminals.Run("on 1003", "wait MFE_LoginForm"));
            string again = Terminals.Run("on 1003", "wait MFE_LoginForm");
            Assert.DoesNotContain("[1003] MFE_SynchDataForm", again);
            Assert.DoesNotContain("[1003] MFE_SynchResourcesForm", again);

            ChecksumManager.Instance.ResetAppDataChecksum();
            ChecksumManager.Instance.ResetAppResourcesChecksum();
            string forced = Terminals.Run("on 1003", "wait MFE_LoginForm");
            Terminals.Ended(forced);
            Assert.Contains("[1003] MFE_SynchResourcesForm", forced);
            Assert.Contains("[1003] MFE_SynchDataForm", forced);
        }

        [Fact]
        public void LanguageSwitchChangesBothResourceSets()
        {
            try
            {
                // Switching to English changes both the menu resources and the server's error
                // messages, seen here through a new connection. The finally block restores
                // Italian, which other tests expect.
                AppStatic.SetAppLanguage(AppDefinitions.LANG_EN);
                Assert.Equal("&Quit", ResourcesData.MENU_APP_QUIT);
                var error = Assert.ThrowsAny<System.Exception>(() => HotelFixture.Connect().MoveTable(1, 1));
                Assert.StartsWith("Cannot move the table", error.Message);
            }
            finally
            {
                AppStatic.SetAppLanguage(AppDefinitions.LANG_IT);
            }
            Assert.Equal("&Esci", ResourcesData.MENU_APP_QUIT);
        }
    }
}
