/*
 * Plain holder pairing a stadium's numeric ID with its image path.
 */
using System.Net.Http;

namespace MitaTo
{
    public class MyAppStadium
    {
        public int ID { get; set; }
        public string image_path { get; set; }
    }
}
