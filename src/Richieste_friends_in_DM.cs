/*
 * Body shared by SearchFriends, AccettaRifiutaAmicizia and NewRequestFriends. All five fields are
 * serialized on every call.
 */
using System.Net.Http;

namespace MitaTo
{
    public class Richieste_friends_in_DM
    {
        public int ID { get; set; }
        public string user_activation_key { get; set; }
        public string user_email { get; set; }
        public bool accetta { get; set; }
        public int id_user_from { get; set; }
    }
}
