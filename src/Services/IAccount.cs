namespace Launcher.Services
{
    /// <summary>
    /// The game portal's sign-in state; the platform registers the implementation.
    /// </summary>
    public interface IAccount
    {
        bool IsLoggedIn();
    }
}
