/*
 * Holds one process-wide cache and sets it to a SystemMemoryCache the first time the class is
 * used.
 */
namespace PriroRo.Organizer.CloudDataAccess
{
    public static class CacheService
    {
        public static ICache Cache;

        static CacheService()
        {
            InitCache();
        }

        private static void InitCache()
        {
            if (Cache == null)
            {
                Cache = new SystemMemoryCache();
            }
        }
    }
}
