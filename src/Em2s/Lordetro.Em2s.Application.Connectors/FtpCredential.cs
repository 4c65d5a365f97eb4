/*
 * Pairs a user name with a password; both are set once in the constructor and exposed through
 * read-only properties.
 */
namespace FendaVia.Em2s
{
    public class FtpCredential
    {
        private readonly string userName;
        
        private readonly string password;
        
        public FtpCredential(string userName, string password)
        {
            this.userName = userName;

            this.password = password;
        }

        public string UserName => userName;

        public string Password => password;
    }
}
