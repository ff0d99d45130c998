/*
 * Contract for keeping records of cached files by ID: listing them, looking one up, adding a
 * record for a stored path, and removing one.
 */
using System.Collections.Generic;

namespace TalviRen.Caching
{
    public interface ICacheMetaManager
    {
        IEnumerable<CachedFileMeta> GetFilesInCache();
        bool TryGetFile( string id, out CachedFileMeta meta );
        void AddMeta( CachableFile file, string path );
        void DeleteMeta( string id );
        void DeleteMeta( CachedFileMeta meta );
    }
}
