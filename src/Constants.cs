using System;

namespace MitaTo
{
    /// <summary>
    /// Addresses of the app's server. Its host:port comes from the APP_SERVER setting, and is this
    /// machine when unset.
    /// </summary>
    public static class Constants
    {
        static readonly string Server = Environment.GetEnvironmentVariable("APP_SERVER") ?? "localhost:5080";

        public static readonly string RestUrlProtocol = "http://";
        public static readonly string RestUrl = Server + "/api/";
        public static readonly string WebUrlProtocol = "http://";
        public static readonly string WebUrl = Server + "/";
        public static readonly string RemoteImageFolder = "images/";
        public static readonly string RemoteImageFolderUserCircle = "user_circle/";
    }
}
