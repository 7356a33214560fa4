// Stand-in for GMap.NET.Core: the library's global settings and its tile cache.
namespace GMap.NET
{
    public enum AccessMode
    {
        CacheOnly
    }

    public class Singleton<T> where T : new()
    {
        private static readonly T sInstance = new T();

        public static T Instance
        {
            get { return sInstance; }
        }
    }

    /// <summary>
    /// Where map tiles are cached.
    /// </summary>
    public interface PureImageCache
    {
    }

    /// <summary>
    /// Global switches of the map library.
    /// </summary>
    public class GMaps
    {
        public static GMaps Instance
        {
            get { return Singleton<GMaps>.Instance; }
        }

        public AccessMode Mode { get; set; }
        public bool UseDirectionsCache { get; set; }
        public bool UseGeocoderCache { get; set; }
        public bool UsePlacemarkCache { get; set; }
        public bool UseRouteCache { get; set; }
        public bool UseUrlCache { get; set; }
        public PureImageCache PrimaryCache { get; set; }
        public PureImageCache SecondaryCache { get; set; }
    }
}

namespace GMap.NET.CacheProviders
{
    /// <summary>
    /// The tile cache in a folder. No tiles are fetched here, so nothing is written to it.
    /// </summary>
    public class SQLitePureImageCache : PureImageCache
    {
        public string CacheLocation { get; set; }
    }
}
