// Stand-in for the speech SDK's Credentials (IBM.Watson.DeveloperCloud, a third-party SDK): the
// user, password or token and service URL a request is sent with.
namespace IBM.Watson.DeveloperCloud.Utilities
{
    public class Credentials
    {
        public Credentials(string userName, string password, string url = null)
        {
            User = userName;
            Password = password;
            Url = url;
        }

        public string User { get; set; }

        public string Password { get; set; }

        public string Url { get; set; }

        public string AuthenticationToken { get; set; }

        /// <summary>True with a user and password or with a token: a request can be sent.</summary>
        internal bool HasCredentials()
        {
            return !string.IsNullOrEmpty(AuthenticationToken)
                   || (!string.IsNullOrEmpty(User) && !string.IsNullOrEmpty(Password));
        }
    }
}
