/*
 * Signup body posted by SignupAsync. Every field is a string sent as-is, including user_pass and
 * codiceAmico.
 */
using System.Net.Http;

namespace MitaTo
{
    public class reg_in_DM
    {
        public string user_email { get; set; }
        public string user_pass { get; set; }
        public string user_name { get; set; }
        public string user_surname { get; set; }
        public string user_nicename { get; set; }
        public string codiceAmico { get; set; }
    }

}
