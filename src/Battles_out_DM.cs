/*
 * Data shapes for the battle endpoints. A response envelope carries a list of battles. Each battle
 * holds its stadium fields and a list of participant entries, each with the user's juggle count
 * and pending flag.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace MitaTo
{
    public class Battles_out_DM:out_DM
    {
        /// <summary>
        /// This is filled from the JSON `records` array. It stays null when the caller gets the
        /// genericError fallback, because that helper sets only resCode and resMess.
        /// </summary>
        public List<Battle_DM> records { get; set; }
    }

    public class Battle_DM
    {
        public int                  ID { get; set; }
        public bool         completata { get; set; }
        public int          create_by { get; set; }
        public int             winner { get; set; }
        public bool          is_royal { get; set; }
        public int         id_stadium { get; set; }
        public string        img_stadio { get; set; }
        public string       nome_stadio { get; set; }
        public List<Battle_users_DM> utenti { get; set; }
    }

    public class Battle_users_DM
    {
        public int  id_user { get; set; }
        public int num_juggle { get; set; }
        public bool  is_pending { get; set; }
        public string user_nicename { get; set; }
    }
}
