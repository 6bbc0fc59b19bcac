/*
 * Empty view model for a news page, adding nothing to BaseViewModel.
 */
namespace Launcher.ViewModels
{
    public class NewsViewModel : BaseViewModel
    {
        public NewsViewModel()
        {
        }
    }
}
