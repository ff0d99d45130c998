using System.Collections.Generic;
using System.Linq;
using System.IO;

using UnityEngine;
using UnityEngine.Events;
using System;

namespace TalviRen.Caching
{
    /// <summary>
    /// Keeps a folder under persistentDataPath in sync with a set of cachables. Only one sync runs
    /// at a time; completion is signalled once the pending download count reaches zero.
    /// </summary>
    public class CacheManager : MonoBehaviour
    {
        private const string cacheFolderName = "file_cache";
        // Cap the disk space used by the cache. This should be larger than 10GB if a user of this script may synchronize whole APKs.
        // If more disk space is required to download all of the current cachables, the cache will just use that instead...
        private const long maximumCacheSizeForUncachedFilesBytes = 10L * 1024L * 1024L * 1024L;

        [SerializeField]
        private DownloaderManager downloaderManager;

        private ICacheMetaManager cacheMetaManager;

        // Contains the last changed time advertised at the time of download start. Will be used to fill the cacheMetaManager after the download has finished.
        private Dictionary<string, long> downloads_id2lastChanged;
        private int pendingDownloads;
        private int totalDownloads;

        private Dictionary<string, string> headers;

        private System.Action<bool> onCacheSyncCompleteCallback;

        public event System.Action<bool> CachingStateChanged;
        public event System.Action<float> OnDownloadProgressChanged;

        public bool CacheInProgress { get; private set; }

        /// <summary>
        /// Guards pendingDownloads and totalDownloads, since downloader callbacks may arrive while
        /// QueueNewFiles is still enqueueing.
        /// </summary>
        private object pendingDownloadsLock = new object();

        private bool errorWhileCaching;

        /// <summary>
        /// The meta store is created here, so every public member that reads the cache requires
        /// Awake to have run.
        /// </summary>
        public void Awake()
        {
            downloads_id2lastChanged = new Dictionary<string, long>();
            cacheMetaManager = new PlayerPrefsCacheMetaManager();
            headers = new Dictionary<string, string>();

            if( downloaderManager )
            {
                SetDownloadManager( downloaderManager );
            }
        }

        /// <summary>
        /// Listeners are moved off the previous downloader first so its events stop reaching this
        /// manager.
        /// </summary>
        public void SetDownloadManager( DownloaderManager downloaderManager )
        {
            if( this.downloaderManager )
            {
                UnregisterDownloaderCallbacks();
            }

            this.downloaderManager = downloaderManager;

            RegisterDownloaderCallbacks();
        }

        /// <summary>
        /// Removing all downloads is expected to raise cancelled and removed events; each marks the
        /// sync as failed, and the first for each download of this sync counts it down.
        /// </summary>
        public void CancelCurrentSync()
        {
            downloaderManager.Downloader.RemoveAll();
        }

        public IEnumerable<string> GetAllCachedFiles()
        {
            IEnumerable<CachedFileMeta> metas = cacheMetaManager.GetFilesInCache();
            List<string> filePaths = new List<string>();
            foreach( CachedFileMeta meta in metas )
            {
                filePaths.Add( meta.FilePath );
            }

            return filePaths;
        }

        public string GetCachedFilePath( string id )
        {
            if( cacheMetaManager.TryGetFile( id, out var meta ) )
            {
                return meta.FilePath;
            } 
            else
            {
                Debug.LogError( $"Got request for cached filepath of uncached file {id}." );
                // Callers must handle null here; TryGetCachedFilePath gives an empty string
                // instead.
                return null;
            }
        }

        public bool TryGetCachedFilePath( string id, out string file )
        {
            if( cacheMetaManager.TryGetFile( id, out var meta ) )
            {
                file = meta.FilePath;
                return true;
            } 
            else
            {
                file = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// onCompleted receives true when any enqueue or download failed, not on success.
        /// </summary>
        public void SynchronizeCache( IEnumerable<ICachable> toCache, Action<bool> onCompleted )
        {
            if( CacheInProgress )
            {
                Debug.LogError( $"Trying to start cache synchronization while another synchronization is already in progress. The new sync will not be started." );
                return;
            }

            errorWhileCaching = false;
            CacheInProgress = true;
            onCacheSyncCompleteCallback = onCompleted;
            // CacheInProgress is set before any work, so a second call made from within the
            // callbacks is rejected.
            CachingStateChanged?.Invoke( true );

            Debug.Log( $"Synchronizing Cache" );

            CancelCurrentCacheOperation();

            ApplyCacheUpdate( toCache );
        }

        public void ForceDeleteFile( string id )
        {
            if( cacheMetaManager.TryGetFile( id, out var meta ) )
            {
                DeleteCachedFile( meta );
            } 
            else
            {
                Debug.LogError( $"Got request to force delete uncached file {id}." );
            }
        }

        /// <summary>
        /// A null or blank token removes the header. The same dictionary is passed to every
        /// enqueue, so changes apply to later downloads.
        /// </summary>
        public void SetBearerToken( string token )
        {
            if( !string.IsNullOrWhiteSpace( token ) )
            {
                headers["Authorization"] = "Bearer " + token;
            } 
            else
            {
                if( headers.ContainsKey( "Authorization" ) )
                    headers.Remove( "Authorization" );
            }
        }

        /// <summary>
        /// Metas are removed first, then anything left in the folder, including files with no meta
        /// such as partial downloads.
        /// </summary>
        public void ClearCache()
        {
            // Clear all meta...
            foreach( CachedFileMeta meta in cacheMetaManager.GetFilesInCache() )
            {
                DeleteCachedFile( meta );
            }

            // ...and all remaining files, if anything was ever downloaded.
            string folder = GetCacheFolderFullPath();
            foreach( string s in Directory.Exists( folder ) ? Directory.GetFiles( folder ) : new string[0] )
            {
                try
                {
                    File.Delete( s );
                }
                catch( System.Exception e )
                {
                    Debug.LogError( $"Exception while deleting file left in cache folder after clearing cache: {e}" );
                }
            }
        }

        /// <summary>
        /// Example: ID "logo", URL ".../logo.png" gives "file_cache/logo_downloaded.png"; with no
        /// URL extension and fallback ".jpg", "logo_downloaded.jpg".
        /// </summary>
        private string GetCachableFilePath( CachableFile file )
        {
            string urlExtension = Path.GetExtension( file.URL );
            if( string.IsNullOrWhiteSpace( urlExtension ) && !string.IsNullOrWhiteSpace( file.FallbackExtension ) )
            {
                urlExtension = file.FallbackExtension;
            }

            return Path.Combine( Path.Combine( Application.persistentDataPath, cacheFolderName ), file.ID + "_downloaded" + urlExtension );
        }

        private void CancelCurrentCacheOperation()
        {
        }

        /// <summary>
        /// Order matters: outdated files are deleted first so they are both counted as needing a
        /// download and excluded from the current cache size.
        /// </summary>
        private void ApplyCacheUpdate( IEnumerable<ICachable> cachablesToCache )
        {
            DeleteFilesToUpdate( cachablesToCache );
            var filesToDownload = GetUncachedFiles( cachablesToCache );

            // Always check required disk space after deleting old/out-of-date files, since we could in theory gain disk space by removing those files.
            long requiredDiskSpace = GetNewRequiredDiskSpace( filesToDownload );
            long currentCacheSizeBytes = CalculateSizeAlreadyInCacheBytes();
            // Example: 2 GB to download, 9 GB cached, 10 GB limit gives 1 GB to clear. A zero or
            // negative result clears nothing.
            long spaceToClear = requiredDiskSpace + currentCacheSizeBytes - maximumCacheSizeForUncachedFilesBytes;
            ClearDiskSpace( spaceToClear, cachablesToCache );

            QueueNewFiles( filesToDownload );
        }

        /// <summary>
        /// A cached file is outdated only if some requested file with the same ID has a newer
        /// LastChangedUTC. Cached files no longer requested are kept here.
        /// </summary>
        private void DeleteFilesToUpdate( IEnumerable<ICachable> cachablesToCache )
        {
            var filesInCache = cacheMetaManager.GetFilesInCache();
            foreach( CachedFileMeta meta in filesInCache )
            {
                bool isOutOfDate = false;
                // Enumerate all cachables to see if there is a current version of the current file.
                foreach( ICachable cachable in cachablesToCache )
                {
                    foreach( CachableFile cachableFile in cachable.GetFiles() )
                    {
                        if( meta.ID == cachableFile.ID && meta.LastChangedUTC < cachableFile.LastChangedUTC )
                        {
                            Debug.Log( $"Existing file is used and out-of-date, deleting: {meta.ID}" );
                            isOutOfDate = true;
                            break;
                        }
                    }

                    if( isOutOfDate )
                        break;
                }

                if( isOutOfDate )
                {
                    DeleteCachedFile( meta );
                }
            }
        }

        /// <summary>
        /// The meta is only removed if the file deletion did not throw, so a locked file keeps its
        /// meta and stays listed.
        /// </summary>
        private void DeleteCachedFile( CachedFileMeta file )
        {
            Debug.Log( $"Deleting cached file: {file.ID}" );
            try
            {
                File.Delete( file.FilePath );
                cacheMetaManager.DeleteMeta( file );
            } catch( System.Exception e)
            {
                Debug.LogError( $"Exception while deleting unused file with ID {file.ID} and path {file.FilePath}. Exception {e}" );
            }
        }

        private long GetNewRequiredDiskSpace( List<CachableFile> filesToDownload )
        {
            long totalSize = 0;
            foreach( CachableFile file in filesToDownload )
            {
                totalSize += file.SizeBytes;
            }

            return totalSize;
        }

        /// <summary>
        /// Measures actual file lengths on disk; metas whose file is missing count as zero bytes.
        /// </summary>
        private long CalculateSizeAlreadyInCacheBytes()
        {
            IEnumerable<CachedFileMeta> filesInCache = cacheMetaManager.GetFilesInCache();
            long bytes = 0;
            foreach( CachedFileMeta meta in filesInCache )
            {
                if( File.Exists( meta.FilePath ) )
                {
                    FileInfo info = new FileInfo( meta.FilePath );
                    bytes += info.Length;
                }
            }

            return bytes;
        }

        /// <summary>
        /// Frees space starting with the oldest LastChangedUTC, skipping any file whose ID is still
        /// requested. bytesToClear may stay positive if only in-use files remain.
        /// </summary>
        private void ClearDiskSpace( long bytesToClear, IEnumerable<ICachable> cachablesToCache )
        {
            // Sort all cached files by oldest last changed time.
            List<CachedFileMeta> metas = new List<CachedFileMeta>( cacheMetaManager.GetFilesInCache() );
            metas.Sort( (CachedFileMeta a, CachedFileMeta b) =>
            {
                if( a.LastChangedUTC < b.LastChangedUTC ) return -1;
                else if( a.LastChangedUTC > b.LastChangedUTC ) return 1;
                else return 0;
            } );

            // Delete oldest meta first. Stop when we got the needed space, or all metas have been deleted.
            for( int i = 0; i < metas.Count && bytesToClear > 0; i++ )
            {
                // Don't delete files that belong to a cachable still in use.
                bool doDelete = true;
                foreach( ICachable cachable in cachablesToCache )
                {
                    foreach( CachableFile file in cachable.GetFiles() )
                    {
                        if( metas[i].ID == file.ID )
                        {
                            doDelete = false;
                            break;
                        }
                    }
                }

                if( doDelete )
                {
                    // The length is read before deletion; if deletion fails the bytes are still
                    // counted as cleared. A meta whose file is gone frees nothing.
                    FileInfo info = new FileInfo( metas[i].FilePath );
                    if( info.Exists )
                        bytesToClear -= info.Length;

                    DeleteCachedFile( metas[i] );
                }
            }
        }

        // Doesn't just get all the uncached files, but also the files that are cached, but out of date. We delete the out-of-date files before!
        private List<CachableFile> GetUncachedFiles( IEnumerable<ICachable> cachablesToCache )
        {
            List<CachableFile> uncachedFiles = new List<CachableFile>();

            foreach( var cachable in cachablesToCache )
            {
                foreach( var cachableFile in cachable.GetFiles() )
                {
                    bool isCached = false;
                    foreach( CachedFileMeta meta in cacheMetaManager.GetFilesInCache() )
                    {
                        if( meta.ID == cachableFile.ID )
                        {
                            Debug.Log( $"File is cached and up-to-date: {meta.ID}" );
                            isCached = true;
                            break;
                        }
                    }

                    // A file listed twice (a video chosen and also forced by a lesson) is fetched once.
                    if( !isCached && !uncachedFiles.Exists( f => f.ID == cachableFile.ID ) )
                    {
                        Debug.Log( $"File is not cached: {cachableFile.ID}" );
                        uncachedFiles.Add( cachableFile );
                    }
                }
            }

            return uncachedFiles;
        }

        private void QueueNewFiles( List<CachableFile> newFiles )
        {
            lock (pendingDownloadsLock)
            {
                // totalDownloads is fixed for the sync and is the denominator for progress
                // reports.
                pendingDownloads = newFiles.Count;
                totalDownloads = pendingDownloads;
            }

            string filePath;
            AUpdatingDownloader.EnqueueSkipReason reason;
            foreach( CachableFile file in newFiles )
            {
                filePath = GetCachableFilePath( file );
                Debug.Log( $"Downloading {file.URL} to {filePath}." );
                // Each enqueue is stamped with the current UTC time, not the file's
                // LastChangedUTC.
                if ( !downloaderManager.Downloader.TryEnqueue( file.ID, file.URL, filePath, headers, System.DateTime.UtcNow, out reason ) )
                {
                    Debug.LogError( $"Failed to enqueue file for cache download, skipReason = {reason}" );
                    errorWhileCaching = true;
                    lock( pendingDownloadsLock )
                    {
                        pendingDownloads--;
                        continue;
                    }
                }
                // Store the lastChanged time for the download ID now, so we place the correct value in the cacheMetaManager when the download completes.
                downloads_id2lastChanged[file.ID] = file.LastChangedUTC;
            }
            // The careful eyes will see that the progress can only go from 1/x to 0/x via this method, but never back up to 1/x if a new download is added. This could happen
            // if a download finishes before the last item is enqueued, resulting in 0/total downloads being reached. This is less of an issue in a scenario where we always synchronize
            // all files (like uploader requirements or runtime representation), because they'll always start at 0% and should immediately have files to download.
            lock (pendingDownloadsLock)
            {
                // With no files to download, progress is reported finished (0) and completion
                // then fires immediately.
                OnDownloadProgressChanged?.Invoke( totalDownloads == 0 ? 0f : (float) pendingDownloads / (float) totalDownloads );

                if( pendingDownloads == 0 )
                {
                    OnCacheSyncCompleted();
                }
            }
        }

        /// <summary>
        /// The callback is cleared after use so it fires at most once per sync.
        /// </summary>
        private void OnCacheSyncCompleted()
        {
            Debug.Log( $"Cache synchronization complete." );
            CacheInProgress = false;
            CachingStateChanged?.Invoke( false );
            onCacheSyncCompleteCallback?.Invoke( errorWhileCaching );
            onCacheSyncCompleteCallback = null;
        }

        private void RegisterDownloaderCallbacks()
        {
            downloaderManager.Downloader.OnQueuedEvent.AddListener( OnDownloadQueued );
            downloaderManager.Downloader.OnWaitingForNetworkEvent.AddListener( OnDownloadWaitingForNetwork );
            downloaderManager.Downloader.OnCompletedEvent.AddListener( OnDownloadComplete );
            downloaderManager.Downloader.OnErrorEvent.AddListener( OnDownloadError );
            downloaderManager.Downloader.OnStartedEvent_incomplete.AddListener( OnDownloadStarted );
            downloaderManager.Downloader.OnProgressEvent.AddListener( OnDownloadProgress );
            downloaderManager.Downloader.OnCancelledEvent.AddListener( OnDownloadCancelled );
            downloaderManager.Downloader.OnDeletedEvent.AddListener( OnDownloadDeleted );
            downloaderManager.Downloader.OnRemovedEvent.AddListener( OnDownloadRemoved );
        }

        private void UnregisterDownloaderCallbacks()
        {
            downloaderManager.Downloader.OnQueuedEvent.RemoveListener( OnDownloadQueued );
            downloaderManager.Downloader.OnWaitingForNetworkEvent.RemoveListener( OnDownloadWaitingForNetwork );
            downloaderManager.Downloader.OnCompletedEvent.RemoveListener( OnDownloadComplete );
            downloaderManager.Downloader.OnErrorEvent.RemoveListener( OnDownloadError );
            downloaderManager.Downloader.OnStartedEvent_incomplete.RemoveListener( OnDownloadStarted );
            downloaderManager.Downloader.OnProgressEvent.RemoveListener( OnDownloadProgress );
            downloaderManager.Downloader.OnCancelledEvent.RemoveListener( OnDownloadCancelled );
            downloaderManager.Downloader.OnDeletedEvent.RemoveListener( OnDownloadDeleted );
            downloaderManager.Downloader.OnRemovedEvent.RemoveListener( OnDownloadRemoved );
        }

        private void OnDownloadQueued( ADownload download, bool waitingOnNetwork )
        {
            if( waitingOnNetwork )
            {
                OnDownloadWaitingForNetwork( download );
            }
        }

        private void OnDownloadWaitingForNetwork( ADownload download )
        {
        }

        /// <summary>
        /// Every queued download must reach this exactly once, via complete, error, cancel, delete
        /// or remove, or the sync never completes.
        /// </summary>
        private void FinishPendingDownload()
        {
            lock( pendingDownloadsLock )
            {
                pendingDownloads--;
                OnDownloadProgressChanged?.Invoke( (float) pendingDownloads / (float) totalDownloads );
                if( pendingDownloads == 0 )
                {
                    OnCacheSyncCompleted();
                }
            }
        }

        /// <summary>
        /// download.Title carries the file ID given to TryEnqueue.
        /// </summary>
        private void OnDownloadComplete( ADownload download )
        {
            lock( pendingDownloadsLock )
            {
                long lastChanged = 0;
                if( !downloads_id2lastChanged.TryGetValue( download.Title, out lastChanged ) )
                {
                    Debug.LogError( $"CacheManager received an OnComplete from a download with an unknown ID ({download.Title}). This is likely because the download was" +
                        $" started, the app was then restarted, and only then did the download finish. The file will still be added to the cacheMetaManager, but with a" +
                        $" lastChangedValue of 0." );

                    // We'll just use the default lastChange=0.
                }

                string fileName = download.File;
                // UVR downloader stores tmp files until a file has been completely downloaded. We need to remove the .tmp!
                if( fileName.EndsWith( ".tmp" ) )
                {
                    fileName = fileName.Substring( 0, fileName.Length - ".tmp".Length );
                }

                // The meta keeps the final path without .tmp, which is where the completed file is
                // expected to be read from.
                cacheMetaManager.AddMeta( new CachableFile( download.Title, download.Url, Path.GetExtension( fileName ), download.Total, lastChanged ), fileName );
                // Only a download queued by this sync counts down its pending downloads.
                if( downloads_id2lastChanged.Remove( download.Title ) )
                    FinishPendingDownload();
            }
        }

        private void OnDownloadError( ADownload download, ADownloader.Error error )
        {
            Debug.LogError( $"CacheManager received download Error event: {download.Title}" );
            errorWhileCaching = true;

            // Remove the lastChanged time for this download, since we won't add it to the meta manager.
            // Only a download queued by this sync counts down its pending downloads, and only once.
            if( downloads_id2lastChanged.Remove( download.Title ) )
                FinishPendingDownload();
        }

        private void OnDownloadStarted( ADownload download )
        {
        }

        private void OnDownloadProgress( ADownload download, long etaInMilliseconds, long bytesPerSecond)
        {
        }

        private void OnDownloadCancelled( ADownload download )
        {
            Debug.Log( $"CacheManager received download Cancelled event: {download.Title}" );
            errorWhileCaching = true;

            // Remove the lastChanged time for this download, since we won't add it to the meta manager.
            // Only a download queued by this sync counts down its pending downloads, and only once.
            if( downloads_id2lastChanged.Remove( download.Title ) )
                FinishPendingDownload();
        }

        private void OnDownloadDeleted( ADownload download )
        {
            Debug.LogError( $"CacheManager received download Deleted event: {download.Title}" );
            errorWhileCaching = true;

            // Remove the lastChanged time for this download, since we won't add it to the meta manager.
            // Only a download queued by this sync counts down its pending downloads, and only once.
            if( downloads_id2lastChanged.Remove( download.Title ) )
                FinishPendingDownload();
        }

        private void OnDownloadRemoved( ADownload download )
        {
            // Debug power tooling only, you probably never want to delete a download along with all files...
            // We don't add the downloadable to the cacheMetaManager.

            Debug.LogError( $"CacheManager received download Removed event: {download.Title}" );
            errorWhileCaching = true;

            // Remove the lastChanged time for this download, since we won't add it to the meta manager.
            // Only a download queued by this sync counts down its pending downloads, and only once.
            if( downloads_id2lastChanged.Remove( download.Title ) )
                FinishPendingDownload();
        }

        private static string GetCacheFolderFullPath()
        {
            return Path.GetFullPath( Path.Combine( Application.persistentDataPath, cacheFolderName ) );
        }
    }
}
