namespace Launcher.Models
{
    public class GameModel
    {
        /// <summary>
        /// The launcher's own version, taken from its assembly.
        /// </summary>
        public static string Version { get; } = typeof(GameModel).Assembly.GetName().Version.ToString(3);
    }
}
