// Stand-in for the maker's framework (GALREVAN.Framework.*), which can't be had.
using Microsoft.Extensions.Caching.Memory;

namespace GALREVAN.Framework.Cache
{
    public interface ICacheService
    {
        Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory);

        void Remove(string key);
    }

    public class MemoryCacheService : ICacheService
    {
        private readonly MemoryCache _cache = new(new MemoryCacheOptions());

        public Task<T> GetOrCreate<T>(string key, Func<Task<T>> factory)
        {
            return _cache.GetOrCreateAsync(key, _ => factory());
        }

        public void Remove(string key)
        {
            _cache.Remove(key);
        }
    }
}
