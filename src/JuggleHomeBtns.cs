using Xamarin.Forms;

namespace MitaTo
{
    /// <summary>
    /// One row of the Juggle tab: its texts, image and the page it opens.
    /// </summary>
    public class JuggleHomeBtns
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string T_align { get; set; }
        public string TargetPage { get; set; }
        public string IMG_url { get; set; }
        public ContentPage PageT { get; set; }
    }
}
