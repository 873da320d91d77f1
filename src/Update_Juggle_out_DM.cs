/*
 * Reply to UpdateJuggle, carrying the user's juggle total, last-session count and record.
 */
using System.Net.Http;

namespace MitaTo
{
    public class Update_Juggle_out_DM : out_DM
    {
        public int ID { get; set; }
        public int juggle_total { get; set; }
        public int juggle_last_session { get; set; }
        public int juggle_record { get; set; }
    }
}
