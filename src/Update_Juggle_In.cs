/*
 * Body posted by UpdateJuggle: a user ID and a session juggle count.
 */
using System.Net.Http;

namespace MitaTo
{
    public class Update_Juggle_In
    {
        public int ID { get; set; }
        public int up_session_juggle { get; set; }
    }

}
