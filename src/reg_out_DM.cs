/*
 * Signup reply reusing login_out_DM's shape unchanged.
 */
using System.Net.Http;

namespace MitaTo
{
    public class reg_out_DM : login_out_DM
    {
    }
}
