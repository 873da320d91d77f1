/*
 * Plain holder pairing a team's numeric ID with its name.
 */
using System.Net.Http;

namespace MitaTo
{
    public class MyAppTeam
    {
        public int ID { get; set; }
        public string team_name { get; set; }
    }
}
