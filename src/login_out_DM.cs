using System.Collections.Generic;

namespace MitaTo
{
    /// <summary>
    /// The user as the server sends it, with the app's stadiums, shirts and teams. It is also what
    /// is saved in LocalUserData.
    /// </summary>
    public class login_out_DM : out_DM
    {
        public int ID { get; set; }
        public string user_activation_key { get; set; }
        public string user_nicename { get; set; }
        public string image_path { get; set; }
        public string team { get; set; }
        public int p_team { get; set; }
        public int t_shirt_ID { get; set; }
        public string t_shirt_path { get; set; }
        public int juggle_total { get; set; }
        public int juggle_last_session { get; set; }
        public int juggle_record { get; set; }
        public string htmlAchievements { get; set; }
        public List<MyAppStadium> appStadiums { get; set; }
        public List<MyAppTshirt> appTshirt { get; set; }
        public List<MyAppTeam> appTeams { get; set; }
    }
}
