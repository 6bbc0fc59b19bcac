/*
 * Keeps items in memory only. Adding always reports success. Fetching returns a copied array, so
 * later adds don't change an earlier result, and forceRefresh is ignored.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Launcher.Models;

namespace Launcher.Services
{
    public class MockDataStore : IDataStore<Item>
    {
        readonly List<Item> items = new List<Item>();

        public Task<bool> AddItemAsync(Item item)
        {
            items.Add(item);
            return Task.FromResult(true);
        }

        public Task<IEnumerable<Item>> GetItemsAsync(bool forceRefresh = false)
        {
            return Task.FromResult<IEnumerable<Item>>(items.ToArray());
        }
    }
}
