/*
 * Name and description of one entry in the server list.
 */
namespace Launcher.Models
{
    public class ServerModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
