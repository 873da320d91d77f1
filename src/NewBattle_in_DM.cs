/*
 * Body for NewBattle, naming the creator, the stadium and the opponents as Battle_users_DM
 * entries.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace MitaTo
{
    public class NewBattle_in_DM
    {
        public int             ID { get; set; }
        public string user_activation_key { get; set; }
        /// <summary>
        /// is_royal goes out as an int here, while Battle_DM reads it back as a bool.
        /// </summary>
        public int           is_royal { get; set; }
        public int          id_stadium { get; set; }
        public List<Battle_users_DM> opponent_list { get; set; }

    }
}
