/*
 * Tests the user tab's shirt and photo editors. Each test first sets the user's team and shirt on
 * the server, then starts the app as that user. It steps through the editor pages and compares the
 * screen, the saved local user file, App.local_userObj and, for the photo, the server's stored
 * file.
 */
using System.IO;
using MitaTo;
using Newtonsoft.Json;
using Xunit;
using static Tests.Harness;

namespace Tests
{
    public class ProfileTests
    {
        [Fact]
        public void Job17_ChangeShirtSavesItAndTheUserTabShowsIt()
        {
            var anna = NewUser("anna");
            // With t_shirt_ID 2, the user tab is expected to show maglietta_02.
            new ChiamateREST().UpdateProfile(new Update_User_In { ID = anna.ID, p_team = 1, t_shirt_ID = 2 }).Wait();
            StartAs(anna);
            Run("tab 3");
            Until("magliette/maglietta_02.png");
            Run("tap my_maglia");
            // For shirt 2 the editor opens on image 1, and next_img moves it to image 2. Saving
            // then gives shirt 3, shown as maglietta_03.
            Assert.Contains("[ID_image_1] Image: http://localhost", Until("page UserCambiaMagliaProfile"));
            Assert.Contains("[ID_image_2] Image: http://localhost", Run("tap next_img", "show"));
            Run("tap SaveButton");
            string shown = Until("modals: 0");
            Assert.Contains("[my_maglia] Image: http://localhost", shown);
            Assert.Contains("magliette/maglietta_03.png", shown);
            // p_team 1 is shown as RED LIONS.
            Assert.Contains("[my_team] Label: RED LIONS", shown);
            var saved = JsonConvert.DeserializeObject<login_out_DM>(File.ReadAllText(Path.Combine(AppData, App.LocalUserData)));
            Assert.Equal(3, saved.t_shirt_ID);
            Assert.Equal(1, saved.p_team);

            Run("tap my_maglia");
            Until("page UserCambiaMagliaProfile");
            // Two prev_img taps move from image 2 down to image 0, which saves as shirt 1.
            Assert.Contains("[ID_image_0] Image: http://localhost", Run("tap prev_img", "tap prev_img", "show"));
            Run("tap SaveButton");
            Assert.Contains("magliette/maglietta_01.png", Until("modals: 0"));
            Assert.Equal(1, App.local_userObj.t_shirt_ID);
        }

        [Fact]
        public void Job18_PhotoAndTeamAreSentAndTheUserTabShowsThem()
        {
            // A unique temporary file holds the photo bytes, which are later compared with the
            // server's copy.
            string photo = Path.Combine(Path.GetTempPath(), "camera-" + System.Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4 });
            System.Environment.SetEnvironmentVariable("CAMERA_PHOTO", photo);
            var anna = NewUser("anna");
            new ChiamateREST().UpdateProfile(new Update_User_In { ID = anna.ID, p_team = 2, t_shirt_ID = 4 }).Wait();
            StartAs(anna);
            Run("tab 3");
            Until("[my_team] Label: BLUE SHARKS");
            Run("tap my_avatar");
            Assert.Contains("[TeamPicker] Picker: Red Lions | Blue Sharks | Green Hawks; selected: Blue Sharks", Until("page UserUploadProfilePhoto"));
            // Picker index 2 is the third option, shown afterwards as GREEN HAWKS.
            Run("select TeamPicker 2", "tap Imgs_cnt");
            Until("[IMG_da_fotocamera] Image: (StreamImageSource)");
            Run("tap SaveButton");
            string shown = Until("modals: 0");
            Assert.Contains("[my_team] Label: GREEN HAWKS", shown);
            Assert.Contains("magliette/maglietta_04.png", shown);
            Assert.Contains("user_circle/" + App.local_userObj.image_path, shown);
            // The uploaded photo must arrive byte for byte in the server's data folder, stored
            // under the user's new image_path.
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Path.Combine(AppData + "-server", App.local_userObj.image_path)));
        }
    }
}
