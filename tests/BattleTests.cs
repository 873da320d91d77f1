/*
 * Drives the app through battle scenarios from start to end. Create and Play set up battles and
 * post scores directly through the REST client, so the server already holds battles with known
 * results before the app starts as a saved user. Each test then moves through the screens with
 * console commands. It polls the screen text until the expected rows appear and cross-checks the
 * app's loaded AllBattles collection. Across these tests, the higher juggle count is expected to
 * win a battle.
 */
using System.Collections.Generic;
using System.Linq;
using MitaTo;
using Xunit;
using static Tests.Harness;

namespace Tests
{
    public class BattleTests
    {
        /// <summary>
        /// Creates a battle on the server as the user by, in stadium 1, with every opponent added
        /// as pending. The royal flag maps to is_royal 1 or 0. Fails the test unless the reply code
        /// is 200, and returns the reply's last record as the new battle.
        /// </summary>
        static Battle_DM Create(login_out_DM by, bool royal, params login_out_DM[] opponents)
        {
            var reply = new ChiamateREST().NewBattle(new NewBattle_in_DM
            {
                ID = by.ID,
                user_activation_key = by.user_activation_key,
                is_royal = royal ? 1 : 0,
                id_stadium = 1,
                opponent_list = opponents.Select(o => new Battle_users_DM { id_user = o.ID, is_pending = true }).ToList()
            }).Result;
            Assert.Equal(200, reply.resCode);
            return reply.records.Last();
        }

        /// <summary>
        /// Posts a juggle count for one user in one battle, as if that user had played it. Any code
        /// but 200 fails the test.
        /// </summary>
        static void Play(login_out_DM user, Battle_DM battle, int juggles)
        {
            Assert.Equal(200, new ChiamateREST().SendBattleJuggle(new UpBattle_in_DM { ID = user.ID, user_activation_key = user.user_activation_key, battle_ID = battle.ID, up_session_juggle = juggles }).Result.resCode);
        }

        [Fact]
        public void Job14_BattleListsShowTheirKindWithResultAndOpponentsAndRefresh()
        {
            var anna = NewUser("anna");
            var bob = NewUser("bob");
            var carla = NewUser("carla");
            // 5 to 3 for anna, so this one lists as won. The next battle goes 9 to 2 for bob, so
            // it lists as lost, and the unplayed one with carla shows WAITING.
            var won = Create(anna, false, bob);
            Play(anna, won, 5);
            Play(bob, won, 3);
            var lost = Create(bob, false, anna);
            Play(bob, lost, 9);
            Play(anna, lost, 2);
            Create(anna, false, carla);
            // The royal battle is the fourth one loaded, but it is kept out of the single-battle
            // list checked below.
            Create(anna, true, bob, carla);

            var app = StartAs(anna);
            Until(s => app.AllBattles.Count == 4, "the battles loaded");
            Run("select list_view 1");
            string shown = Until("page JugglesSingleBattle");
            // Splitting on "row " puts the header text first, so Skip(1) leaves one string per
            // listed battle.
            var rows = shown.Split("row ").Skip(1).ToList();
            Assert.Equal(3, rows.Count);
            Assert.Contains("YOU WON!!", rows[0]);
            Assert.Contains("[singleBattle_opponent] Label: bob Test", rows[0]);
            Assert.Contains("[you_lost] Label: YOU LOST!!", rows[1]);
            Assert.Contains("[status_label] Label: WAITING...", rows[2]);
            Assert.Contains("[singleBattle_opponent] Label: carla Test", rows[2]);

            // A battle made after loading appears only after a refresh. Five Split parts mean four
            // rows, and waiting for "(refreshing)" to disappear avoids counting mid-refresh.
            Create(carla, false, anna);
            Run("refresh list_view");
            Until(s => s.Split("row ").Length == 5 && !s.Contains("(refreshing)"), "four single battles");

            Run("back", "select list_view 2");
            shown = Until("page JugglesRoyalBattle");
            Assert.Single(shown.Split("row ").Skip(1));
            // Both opponents of the royal battle share one label.
            Assert.Contains("[user_in_royalBattle] Label: bob Test  / carla Test", shown);
        }

        [Fact]
        public void Job15_NewBattlePicksAStadiumAndAnAcceptedFriendAndIsCreated()
        {
            var anna = NewUser("anna");
            var bob = NewUser("bob");
            Friends(anna, bob);
            var dario = NewUser("dario");
            // dario's request stays unaccepted, so he must not be offered as an opponent until the
            // Accept call further down.
            Friends(anna, dario, accept: false);
            var app = StartAs(anna);
            Run("select list_view 1");
            Until("page JugglesSingleBattle");
            Run("tap create_new_bnt");
            Until("[ID_image_0] Image");
            // next_img moves the stadium pick from image 0 to image 1. The created battle is then
            // expected to have id_stadium 2.
            Assert.Contains("[ID_image_1] Image: http://localhost", Run("tap next_img", "show"));
            Run("tap AddFriends 0");
            string shown = Until("page NewBattleAddFriendModal");
            Assert.Contains("bob Test", shown);
            Assert.DoesNotContain("dario", shown);
            Accept(anna, dario);
            Run("refresh list_view");
            Until("dario Test");
            // Row 0 is bob. Once he is chosen, the add button is expected to be gone, because a
            // single battle takes one opponent.
            Run("select list_view 0");
            shown = Until("[invia_btn] Button: CREATE");
            Assert.DoesNotContain("[AddFriends", shown);
            Run("tap invia_btn");
            shown = Until("page JugglesSingleBattle");
            Assert.Contains("[singleBattle_opponent] Label: bob Test", shown);
            var battle = app.AllBattles.Single();
            Assert.Equal(2, battle.id_stadium);
            Assert.False(battle.is_royal);
            // The creator comes first in utenti, followed by the chosen opponent.
            Assert.Equal(new[] { anna.ID, bob.ID }, battle.utenti.Select(u => u.id_user));
        }

        [Fact]
        public void NewRoyalBattleTakesEachFriendOnce()
        {
            var anna = NewUser("anna");
            var bob = NewUser("bob");
            var carla = NewUser("carla");
            Friends(anna, bob);
            Friends(anna, carla);
            var app = StartAs(anna);
            Run("select list_view 2");
            Until("page JugglesRoyalBattle");
            Run("tap create_new_bnt");
            Until("page NewBattle");
            // bob is picked twice, yet the expected user list holds him once, so the repeated pick
            // must add nothing.
            foreach (var friend in new[] { bob, carla, bob })
            {
                Run("tap AddFriends 0");
                Until("page NewBattleAddFriendModal");
                // The row index is looked up in app.AllFriends, which the test relies on to match
                // the modal's list order.
                Run("select list_view " + app.AllFriends.ToList().FindIndex(f => f.ID == friend.ID));
                Until("page NewBattle \"NEW BATTLE\"");
            }
            Run("tap invia_btn");
            Until("page JugglesRoyalBattle");
            Until(s => app.AllBattles.Count == 1, "the new battle");
            Assert.Equal(new[] { anna.ID, bob.ID, carla.ID }, app.AllBattles.Single().utenti.Select(u => u.id_user));
        }

        [Fact]
        public void Job16_BattleDetailPlaysTheUsersPartAndShowsTheWinner()
        {
            // Makes the sensor's session report 4 juggles, which is later compared with bob's 6.
            System.Environment.SetEnvironmentVariable("SENSOR_JUGGLES", "4");
            var anna = NewUser("anna");
            var bob = NewUser("bob");
            var battle = Create(anna, false, bob);
            var app = StartAs(anna);
            Until(s => app.AllBattles.Count == 1, "the battle loaded");
            Run("select list_view 1");
            Until("page JugglesSingleBattle");
            Run("select list_view 0");
            Assert.Contains("[invia_btn] Button: GO JUGGLE", Until("page BattleDett"));
            Run("tap invia_btn");
            ConnectSensor();
            Until("page GoJuggle \"GO JUGGLE\"");
            Run("tap tasto_start");
            // The detail page is expected to show the session's count of 4 and to drop its GO
            // JUGGLE button.
            string shown = Until(s => s.Contains("page BattleDett") && s.Contains("Label: 4"), "the detail with the session's count");
            Assert.DoesNotContain("GO JUGGLE", shown);
            Assert.Contains("[status_label] Label: Waiting", shown);

            // bob's 6 beats anna's 4, so after a refresh the list shows a loss and winner holds
            // bob's ID.
            Play(bob, battle, 6);
            Run("back", "refresh list_view");
            Until("[you_lost] Label: YOU LOST!!");
            Assert.Equal(bob.ID, app.AllBattles.Single().winner);
        }
    }
}
