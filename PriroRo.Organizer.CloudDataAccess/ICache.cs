namespace PriroRo.Organizer.CloudDataAccess
{
    /// <summary>
    /// A store of cached values by key, used by the caching aspects.
    /// </summary>
    public interface ICache
    {
        object this[string key] { get; set; }

        bool Contains(string key);

        void Delete(string key);

        void Clear();
    }
}
