namespace MitaTo
{
    /// <summary>
    /// Body that names the user: friends list and battle list calls.
    /// </summary>
    public class req_user_DM
    {
        public int ID { get; set; }
        public string user_activation_key { get; set; }
    }
}
