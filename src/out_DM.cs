namespace MitaTo
{
    /// <summary>
    /// Base of every server reply: resCode 200 is success, any other code comes with resMess.
    /// </summary>
    public class out_DM
    {
        public int resCode { get; set; }
        public string resMess { get; set; }
    }
}
