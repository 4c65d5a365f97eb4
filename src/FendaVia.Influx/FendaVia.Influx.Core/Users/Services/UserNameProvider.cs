using System.Threading;

namespace FendaVia.Influx.Users
{
    /// <summary>
    /// The name of the user the current operation runs for (set per request or per task, flowing with the
    /// asynchronous calls); "System" when none is set.
    /// </summary>
    public class UserNameProvider : IUserNameProvider
    {
        public const string SystemUserName = "System";

        private readonly AsyncLocal<string> userName = new AsyncLocal<string>();

        public string GetUserName()
        {
            return string.IsNullOrWhiteSpace(userName.Value) ? SystemUserName : userName.Value;
        }

        public void SetUserName(string userName)
        {
            this.userName.Value = userName;
        }
    }
}
