/*
 * Declares a getter and a setter for a user name string.
 */
namespace FendaVia.Influx.Users
{
    public interface IUserNameProvider
    {
        string GetUserName();
        void SetUserName(string userName);
    }
}
