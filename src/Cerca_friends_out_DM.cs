/*
 * Reply to SearchFriends: `records` holds friends_DM entries, and is null on the fallback.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace MitaTo
{
    public class Cerca_friends_out_DM : out_DM
    {
        public List<friends_DM> records { get; set; }
    }
}
