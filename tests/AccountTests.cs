/*
 * Each test drives the app through the Harness helpers: NewUser and Friends prepare accounts on
 * the server, Start or StartAs opens the app, Run sends text commands such as "tab 3" and returns
 * the screen text, and Until waits for text or a condition. A test can seed data beforehand
 * through ChiamateREST or files in AppData. The asserts then check both the screen and the JSON
 * files the app saved.
 */
using System.IO;
using System.Linq;
using MitaTo;
using Newtonsoft.Json;
using Xunit;
using static Tests.Harness;

namespace Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Reads a file the app wrote under AppData, so a test can check what was saved as well as
        /// what was shown.
        /// </summary>
        static string Saved(string file) => File.ReadAllText(Path.Combine(AppData, file));

        [Fact]
        public void Job2_StartWithSavedUserReloadsItAndTheLists()
        {
            var anna = NewUser("anna");
            var bob = NewUser("bob");
            Friends(anna, bob);
            // The record becomes 9 only on the server; StartAs gets the earlier anna with record
            // 0, so a shown 9 proves the user was reloaded.
            new ChiamateREST().UpdateJuggle(new Update_Juggle_In { ID = anna.ID, up_session_juggle = 9 }).Wait();

            var app = StartAs(anna);
            Run("tab 3");
            string shown = Until(s => s.Contains("[record_session_txt] Label: 9") && s.Contains("bob Test"), "the user and friend from the server");
            Assert.Contains("[my_user_nicename] Label: anna Test", shown);
            Assert.Contains("\"resCode\":200", Saved(app.LocalFriendsListData));
            Assert.Equal(9, JsonConvert.DeserializeObject<login_out_DM>(Saved(App.LocalUserData)).juggle_record);
            // The start-up scan must also list the sensor, not just the user and the lists.
            Until(s => App.All_DevicesList.Any(d => d.Name == "FootSensor"), "the sensor found by the scan");
        }

        [Fact]
        public void ARefusedReloadKeepsTheSavedUserAndTheCachedBattles()
        {
            var anna = NewUser("anna");
            var bob = NewUser("bob");
            // The battle is created on the server and written into the app's battle cache before
            // start, so the kept cache can be told apart from a fresh load.
            var cached = new ChiamateREST().NewBattle(new NewBattle_in_DM { ID = anna.ID, user_activation_key = anna.user_activation_key, id_stadium = 1, opponent_list = new System.Collections.Generic.List<Battle_users_DM> { new Battle_users_DM { id_user = bob.ID } } }).Result;
            Directory.CreateDirectory(AppData);
            File.WriteAllText(Path.Combine(AppData, "LocalBattlesData.json"), JsonConvert.SerializeObject(cached));
            // A key the server does not know makes the reload fail. The record of 21 exists only
            // locally, so seeing it shows the saved user was kept.
            anna.user_activation_key = "an old key";
            anna.juggle_record = 21;

            var app = StartAs(anna);
            Run("tab 3");
            Until("[record_session_txt] Label: 21");
            Assert.Equal("an old key", App.LocalUserToken);
            Assert.Single(app.AllBattles);
            Assert.Contains("\"resCode\":200", Saved(app.LocalBattlesData));
        }

        [Fact]
        public void Job3_LoginChecksItsFieldsShowsTheServersRefusalAndSignsIn()
        {
            var anna = NewUser("anna");
            Start();
            // No "@", so the app refuses the address itself before any call.
            Assert.Contains("[messageLabel] Label: Invalid email address", Run("type usernameEntry anna.example.com", "type passwordEntry secret1", "tap invia_btn", "show"));
            // This address passes the app's check but is not registered, so the refusal shown
            // comes from the server.
            Run("type usernameEntry anna@example.football", "tap invia_btn");
            Until("[messageLabel] Label: Wrong email or password");
            Run("type usernameEntry anna@example.com", "type passwordEntry wrong1", "tap invia_btn");
            Until("[messageLabel] Label: Wrong email or password");
            Run("type passwordEntry secret1", "tap invia_btn");
            // Waits for the login modal to close before reading the saved user.
            Until("modals: 0");
            Assert.Equal(anna.user_activation_key, JsonConvert.DeserializeObject<login_out_DM>(Saved(App.LocalUserData)).user_activation_key);
            Assert.Contains("anna Test", Run("tab 3", "show"));
        }

        [Fact]
        public void Job4_SignUpChecksItsFieldsRefusesATakenEmailAndSignsIn()
        {
            NewUser("anna");
            Start();
            Run("tap layout 7");
            // Only the email is filled, so the required-fields message comes first.
            Assert.Contains("[messageLabel] Label: Error! All field must be filled", Run("type usernameEntry carla@example", "tap registrati_btn", "show"));
            Run("type passwordEntry abcd", "type nameEntry Carla", "type surnameEntry Verdi", "tap registrati_btn");
            // Both problems appear in one message; the four-character "abcd" is refused here,
            // while "abcde" below gets past the check.
            Assert.Contains("Invalid email address / The password is too short", Run("show"));
            Run("type usernameEntry anna@example.com", "type passwordEntry abcde", "tap registrati_btn");
            // The taken email is only caught by the server, whose refusal text is shown.
            Until("[messageLabel] Label: This email is already registered");
            Run("type usernameEntry carla@juggle.football", "tap registrati_btn");
            Until("modals: 0");
            Assert.Contains("[my_user_nicename] Label: Carla Verdi", Run("tab 3", "show"));
        }

        [Fact]
        public void Job5_LogoutClearsTheUserAndListsAndShowsLogin()
        {
            var anna = NewUser("anna");
            Friends(anna, NewUser("bob"));
            var app = StartAs(anna);
            // Waiting for the friend first makes the empty list after logout a real reset, not a
            // load that never happened.
            Until(s => app.AllFriends.Count == 1, "the friend loaded");
            Run("tab 3", "tap invia_btn");
            Until("page LoginPage");
            Assert.Empty(app.AllFriends);
            // After logout the saved key is blank, and both cached lists are replaced by replies
            // with resCode 0.
            Assert.Equal("", JsonConvert.DeserializeObject<login_out_DM>(Saved(App.LocalUserData)).user_activation_key);
            Assert.Contains("\"resCode\":0", Saved(app.LocalFriendsListData));
            Assert.Contains("\"resCode\":0", Saved(app.LocalBattlesData));
        }

        [Fact]
        public void Job6_UserTabShowsProfileRecordsTopFiveFriendsAndDevice()
        {
            var anna = NewUser("anna");
            var rest = new ChiamateREST();
            rest.UpdateProfile(new Update_User_In { ID = anna.ID, p_team = 2, t_shirt_ID = 3 }).Wait();
            rest.UpdateJuggle(new Update_Juggle_In { ID = anna.ID, up_session_juggle = 12 }).Wait();
            // Sessions of 12 and 4 give last session 4 and record max(12, 4) = 12.
            rest.UpdateJuggle(new Update_Juggle_In { ID = anna.ID, up_session_juggle = 4 }).Wait();
            // Friend records 5, 50, 7, 30, 1, 20 rank as f2 (50), f4 (30), f6 (20), f3 (7), f1
            // (5); f5 with 1 falls outside the top five.
            foreach (var (name, record) in new[] { ("f1", 5), ("f2", 50), ("f3", 7), ("f4", 30), ("f5", 1), ("f6", 20) })
            {
                var friend = NewUser(name);
                rest.UpdateJuggle(new Update_Juggle_In { ID = friend.ID, up_session_juggle = record }).Wait();
                Friends(anna, friend);
            }
            StartAs(anna);
            Run("tab 3", "tap device_grid");
            ConnectSensor();
            string shown = Until("[device_name] Label: FOOTSENSOR");
            Assert.Contains("[battery_img] Image: battery_80", shown);
            Assert.Contains("[my_team] Label: BLUE SHARKS", shown);
            Assert.Contains("magliette/maglietta_03.png", shown);
            Assert.Contains("[last_session_txt] Label: 4", shown);
            Assert.Contains("[record_session_txt] Label: 12", shown);
            var ranking = shown.Split('\n').Where(l => l.Contains("[Title_label]")).Select(l => l.Trim()).ToList();
            // Each ranking line is trimmed and cut after ": " to leave just the shown name.
            Assert.Equal(new[] { "f2 Test", "f4 Test", "f6 Test", "f3 Test", "f1 Test" }, ranking.Select(l => l.Substring(l.IndexOf(": ") + 2)));
        }

        [Fact]
        public void Job19_AchievementsFromTheServerResetAtLogoutAndLogin()
        {
            var anna = NewUser("anna");
            NewUser("bob");
            var app = StartAs(anna);
            // Anna has played no session, so none of the goals are done.
            Assert.Contains("anna Test: 0 OF 3 COMPLETED", Run("tab 2", "show"));
            Run("tab 3", "tap invia_btn");
            Until("page LoginPage");
            // The achievements page is not open after logout, so its HTML is read straight from
            // the third child of its layout.
            var web = (Xamarin.Forms.WebView)((Xamarin.Forms.StackLayout)app.AchievWin.Content).Children[2];
            Assert.Contains("ACHIEVEMENTS NOT FOUND", ((Xamarin.Forms.HtmlWebViewSource)web.Source).Html);
            Run("type usernameEntry bob@example.com", "type passwordEntry secret1", "tap invia_btn");
            Until("modals: 0");
            // Bob's line shows the achievements were fetched again for the new user, not kept from
            // anna.
            Assert.Contains("bob Test: 0 OF 3 COMPLETED", Run("tab 2", "show"));
        }
    }
}
