using System;
using System.IO;
using Launcher.Models;
using Newtonsoft.Json;

namespace Launcher.Services
{
    /// <summary>
    /// Keeps the settings in settings.json beside the launcher, so each copy of the launcher has
    /// its own.
    /// </summary>
    public class JsonSettings : ISettings
    {
        public static string FilePath { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");

        public SettingsModel Load()
        {
            if (!File.Exists(FilePath))
                return new SettingsModel();
            return JsonConvert.DeserializeObject<SettingsModel>(File.ReadAllText(FilePath)) ?? new SettingsModel();
        }

        public void Save(SettingsModel model)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(model, Formatting.Indented));
        }
    }
}
