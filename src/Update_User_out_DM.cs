/*
 * Reply to UpdateProfile, echoing the image path plus both the numeric and text forms of the team
 * and shirt.
 */
using System.Net.Http;

namespace MitaTo
{
    public class Update_User_out_DM : out_DM
    {
        public int     ID { get; set; }
        public string  image_path { get; set; }
        public int     p_team { get; set; }
        public string  team { get; set; }
        public int     t_shirt_ID { get; set; }
        public string  t_shirt_path { get; set; }
    }
}
