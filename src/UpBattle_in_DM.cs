/*
 * Body for SendBattleJuggle: the user, the key, the battle ID and the juggle count.
 */
using System.Net.Http;

namespace MitaTo
{
    public class UpBattle_in_DM
    {
        public int               ID { get; set; }
        public string  user_activation_key { get; set; }
        public int           battle_ID { get; set; }
        public int   up_session_juggle { get; set; }
    }
}
