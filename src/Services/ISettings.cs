/*
 * Loads and saves the launcher's SettingsModel; JsonSettings keeps it as JSON.
 */
using Launcher.Models;

namespace Launcher.Services
{
    public interface ISettings
    {
        SettingsModel Load();
        void Save(SettingsModel model);
    }
}
