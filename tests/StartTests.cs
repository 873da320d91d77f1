/*
 * Checks that an app started with no saved user shows the login page as one modal over the tabs,
 * and that submitting empty fields shows the fill-all-fields message.
 */
using Xunit;
using static Tests.Harness;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void Job1_StartWithoutUserShowsLoginOverTheTabs()
        {
            Start();
            string shown = Run("show");
            Assert.Contains("tabs: [Juggle] Friends Achievements User; modals: 1", shown);
            Assert.Contains("page LoginPage", shown);
            shown = Run("tap invia_btn", "show");
            Assert.Contains("[messageLabel] Label: All field must be filled", shown);
        }
    }
}
