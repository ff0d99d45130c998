/*
 * Record of one file held in the cache: its ID, its path on disk, its source URL and the
 * last-changed time stored when it was added.
 */
namespace TalviRen.Caching
{
    public class CachedFileMeta
    {
        public string ID { get; set; }
        public string FilePath { get; set; }
        public string URL { get; set; }
        public long LastChangedUTC { get; set; }

        public CachedFileMeta(string id, string filePath, string url, long lastChangedUTC)
        {
            ID = id;
            FilePath = filePath;
            URL = url;
            LastChangedUTC = lastChangedUTC;
        }
    }
}
