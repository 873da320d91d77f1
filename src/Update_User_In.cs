/*
 * Body for UpdateProfile. base64 is sent as a plain string inside the JSON payload.
 */
using System.Net.Http;

namespace MitaTo
{
    public class Update_User_In
    {
        public int           ID { get; set; }
        public string    base64 { get; set; }
        public int       p_team { get; set; }
        public int   t_shirt_ID { get; set; }
    }

}
