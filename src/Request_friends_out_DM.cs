/*
 * Reply to NewRequestFriends, adding a user's ID, nicename and email to the envelope.
 */
using System.Net.Http;

namespace MitaTo
{
    public class Request_friends_out_DM : out_DM
    {
        public int ID { get; set; }
        public string user_nicename { get; set; }
        public string user_email { get; set; }
    }
}
