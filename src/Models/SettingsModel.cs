/*
 * Launcher options saved as JSON; Resolution stays 1024 when the file or field is absent.
 */
namespace Launcher.Models
{
    public class SettingsModel
    {
        public string InstallationDirectory { get; set; }
        public bool Fullscreen { get; set; }
        public bool Borderless { get; set; }
        public bool SmoothCamera { get; set; }
        public int Resolution { get; set; } = 1024;
        public bool AllowMultipleInstances { get; set; }
    }
}
