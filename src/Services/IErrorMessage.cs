/*
 * Shows an error to the user; ServerSelectionViewModel uses it when launching fails.
 */
namespace Launcher.Services
{
    public interface IErrorMessage
    {
        void ShowError(string message);
    }
}
