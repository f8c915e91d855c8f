/*
 * Implements the cache interface over the process-wide MemoryCache.Default, so every instance
 * reads and writes the same entries.
 */
using System.Runtime.Caching;

namespace PriroRo.Organizer.CloudDataAccess
{
    public class SystemMemoryCache : ICache
    {
        public object this[string key]
        {

            get
            {
                return MemoryCache.Default[key];
            }
            set
            {
                // The entry is stored with no expiration policy, and MemoryCache rejects a null
                // value.
                MemoryCache.Default[key] = value;
            }
        }

        public bool Contains(string key)
        {
            return MemoryCache.Default.Contains(key);
        }

        public void Delete(string key)
        {
            MemoryCache.Default.Remove(key);
        }

        public void Clear()
        {
            // Entries are removed one key at a time from the shared default cache, so entries
            // other code stored there are dropped too.
            foreach (var element in MemoryCache.Default)
            {
                MemoryCache.Default.Remove(element.Key);
            }
        }
    }
}
