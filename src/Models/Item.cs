/*
 * One text entry; MockDataStore keeps a list of these.
 */
namespace Launcher.Models
{
    public class Item
    {
        public string Text { get; set; }
    }
}
