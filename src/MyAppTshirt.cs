/*
 * Plain holder pairing a shirt's numeric ID with its image path.
 */
using System.Net.Http;

namespace MitaTo
{
    public class MyAppTshirt
    {
        public int ID { get; set; }
        public string image_path { get; set; }
    }
}
