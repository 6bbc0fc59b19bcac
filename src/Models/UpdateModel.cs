/*
 * Only a nested enum listing the possible results of a client update check.
 */
namespace Launcher.Models
{
    public class UpdateModel
    {
        public enum UpdateCheckResultEnum
        {
            Unchecked,
            UpToDate,
            UpdateRequired,
            InvalidPath,
            PatcherException
        }
    }
}
