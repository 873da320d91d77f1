/*
 * Declares no members of its own, so it serializes exactly as req_user_DM does.
 */
using System.Net.Http;

namespace MitaTo
{
    public class listfriends_in_DM : req_user_DM
    {

    }
}
