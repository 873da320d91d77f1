/*
 * Reply model for GetFriends. An envelope with an ID and `records` holds friends_DM entries, each
 * describing one user's profile, juggle counts, team, shirt and pending state.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace MitaTo
{
    public class listfriends_out_DM: out_DM
    {
        public int ID { get; set; }
        public List<friends_DM> records { get; set; }
    }

    /// <summary>
    /// Also the record type of Cerca_friends_out_DM, so search results and the friend list parse
    /// into the same fields.
    /// </summary>
    public class friends_DM
    {
        public int      ID { get; set; }
        public bool     is_pending { get; set; }
        public int      id_user_from { get; set; }
        public string   user_nicename { get; set; }
        public string   user_name { get; set; }
        public string   user_surname { get; set; }
        public string   user_email { get; set; }
        /// <summary>
        /// Kept as text exactly as the JSON delivers it. No date parsing happens in this model.
        /// </summary>
        public string   user_registered { get; set; }
        public int      juggle_total { get; set; }
        public int      juggle_last_session { get; set; }
        public int      juggle_record { get; set; }
        public string   image_path { get; set; }
        public int      p_team { get; set; }
        public string   team { get; set; }
        public string   user_maglia { get; set; }
        public int      t_shirt_ID { get; set; }
        public string   t_shirt_path { get; set; }
    }
}
