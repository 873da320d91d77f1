/*
 * Tests the Friends tab. Friendships and pending requests are seeded through the Harness helpers,
 * then the app starts as a saved user and is steered by commands. The tests check the status text
 * for each request direction, accepting and denying from the detail page, and searching for new
 * users by email. They also check the local friends file the app writes after a refresh.
 */
using System.IO;
using System.Linq;
using MitaTo;
using Xunit;
using static Tests.Harness;

namespace Tests
{
    public class FriendsTests
    {
        [Fact]
        public void Job11_FriendsTabShowsFriendsAndRequestsAndRefreshes()
        {
            var anna = NewUser("anna");
            var bob = NewUser("bob");
            var carla = NewUser("carla");
            Friends(anna, bob);
            // carla has not accepted, so anna sees her own outgoing request as Awaiting
            // Confirmation.
            Friends(anna, carla, accept: false);
            var app = StartAs(anna);
            Run("tab 1");
            string shown = Until("carla Test");
            Assert.Contains("[status_label] Label: Awaiting Confirmation", shown);
            // The row shows the friend's shirt image, which is maglietta_01 for a new user.
            Assert.Contains("magliette/maglietta_01.png", shown);

            // An incoming request from a new user, which anna sees as waiting for her response.
            Friends(NewUser("dario"), anna, accept: false);
            Run("refresh list_view");
            shown = Until(s => s.Contains("dario Test") && !s.Contains("(refreshing)"), "the refreshed list");
            Assert.Contains("[status_label] Label: Waiting for your Response", shown);
            // The refreshed list is also written to the app's local friends file inside AppData.
            Assert.Contains("dario", File.ReadAllText(Path.Combine(AppData, app.LocalFriendsListData)));
        }

        [Fact]
        public void Job12_FriendDetailAcceptsOrRefusesARequest()
        {
            var anna = NewUser("anna");
            // bob and carla send anna requests, and anna sends one to dario. The page must
            // therefore handle both directions.
            Friends(NewUser("bob"), anna, accept: false);
            Friends(NewUser("carla"), anna, accept: false);
            Friends(anna, NewUser("dario"), accept: false);
            var app = StartAs(anna);
            Run("tab 1");
            Until("carla Test");
            // Rows are selected by their index in app.AllFriends, looked up by nicename.
            int bob = app.AllFriends.ToList().FindIndex(f => f.user_nicename == "bob Test");
            Run("select list_view " + bob);
            Assert.Contains("[action_cnt 0] Button: ACCEPT", Until("page ListFriendsPageDett"));
            Run("tap action_cnt 0");
            Until("page ListFriendsPage \"");
            // Accepting returns to the list and clears bob's pending flag.
            Assert.False(app.AllFriends.Single(f => f.user_nicename == "bob Test").is_pending);

            int carla = app.AllFriends.ToList().FindIndex(f => f.user_nicename == "carla Test");
            Run("select list_view " + carla);
            Until("[action_cnt 1] Button: DENY");
            Run("tap action_cnt 1");
            Until("page ListFriendsPage \"");
            // Denying removes carla's entry from the list entirely.
            Assert.DoesNotContain(app.AllFriends, f => f.user_nicename == "carla Test");

            int dario = app.AllFriends.ToList().FindIndex(f => f.user_nicename == "dario Test");
            // An outgoing request opens a detail page with only a status area and no ACCEPT
            // button.
            string shown = Run("select list_view " + dario, "show");
            Assert.Contains("[status_cnt]", shown);
            Assert.DoesNotContain("ACCEPT", shown);
        }

        [Fact]
        public void Job13_AddFriendSearchesLeavesOutKnownUsersAndSendsARequest()
        {
            var anna = NewUser("anna");
            Friends(anna, NewUser("bob"));
            var app = StartAs(anna);
            Run("tab 1");
            Until("bob Test");
            Run("tap add_friends_bnt");
            // An empty search field is rejected as an invalid email before any search runs.
            Assert.Contains("[messageLabel] Label: Invalid email address", Run("tap invia_btn", "show"));
            Run("type friends_search_field nobody@example.com", "tap invia_btn");
            string shown = Until("[no_found_mess] Label: User not found");
            Assert.Contains("[messageLabel] Label: No user found with this email", shown);
            // A bare domain finds nobody while carla does not yet exist.
            Run("type friends_search_field example.com", "tap invia_btn");
            Until("[no_found_mess] Label: User not found");

            // carla signs up after the search page is open. The same search text then finds her,
            // while anna herself and her existing friend bob are left out.
            NewUser("carla");
            Run("tap invia_btn");
            shown = Until("carla Test");
            Assert.DoesNotContain("anna Test", shown);
            Assert.DoesNotContain("bob Test", shown);
            Run("select list_view 0");
            // Selecting the found user sends the request, confirmed by the alert written to
            // Phone.Log.
            UntilLog("> alert \"Request Sent Successfully\": Request sent to carla Test [OK]");
            shown = Until("page ListFriendsPage \"");
            Assert.Contains("carla Test", shown);
            // The request sent this way appears in anna's list as pending.
            Assert.True(app.AllFriends.Single(f => f.user_nicename == "carla Test").is_pending);
        }
    }
}
