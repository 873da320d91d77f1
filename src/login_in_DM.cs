namespace MitaTo
{
    /// <summary>
    /// Body for LoginAsync (email and password) and ReloadUserData (ID and key).
    /// </summary>
    public class login_in_DM
    {
        public int ID { get; set; }
        public string user_activation_key { get; set; }
        public string user_email { get; set; }
        public string user_pass { get; set; }
    }
}
