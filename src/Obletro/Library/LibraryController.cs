/*
 * Sits between the library UI and LibraryRepository. Each server call is wrapped so that expected
 * exceptions are logged and shown in an error popup, and calls that return data fall back to an
 * empty object. It also manages the preload selection, kept through PlayerPrefsPreloadSelector as
 * lessons, chosen media and forced media. GetRequiredCache turns that selection into the file list
 * that CacheManager must hold. SynchronizeCache hands the list over, and its completion callback
 * may offer a retry. CancelCurrentSync stops a run, suppresses the next error popup and unselects
 * unfinished items. Preload and undo methods raise PreloadChanged, while the WithoutNotify
 * variants change the selection silently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Obletro.Api;
using Obletro.Creator;
using Obletro.Data.Api.Model;
using Obletro.Login;
using Obletro.UI.Popup;
using UnityEngine;
using TalviRen.Caching;
using Zenject;
using VideoFileDetailsBody = Obletro.Data.Api.Model.VideoFileDetailsBody;

namespace Obletro.Library {
    public class LibraryController {
        /// <summary>
        /// DO NOT USE THIS. To get its ID, use GetLessonCacheID()
        /// </summary>
        public const string LessonCachePrefix = "lesson_";
        /// <summary>
        /// DO NOT USE THIS. To get its ID, use GetMediaCacheID()
        /// </summary>
        public const string MediaCachePrefix = "media_";

        public event Action LibraryChanged;
        public event Action PreloadChanged;

        private readonly LibraryRepository libraryRepository;
        private readonly CacheManager cacheManager;
        private readonly ErrorPopup.Factory errorPopupFactory;
        private readonly ConfirmPopup.Factory confirmPopupFactory;
        private readonly OAuthAuthorizer oAuthAuthorizer;
        private readonly LazyInject<SaveLoadLessonService> saveLoadLessonService;
        /// <summary>
        /// Set by CancelCurrentSync so the error reported by the cancelled sync is not shown.
        /// OnCacheSynchronizeComplete clears it on the first error it suppresses.
        /// </summary>
        private bool hideErrorPopup = false;

        [Inject]
        public LibraryController(LibraryRepository libraryRepository, ErrorPopup.Factory errorPopupFactory, ConfirmPopup.Factory confirmPopupFactory, CacheManager cacheManager, OAuthAuthorizer oAuthAuthorizer, LazyInject<SaveLoadLessonService> saveLoadLessonService) {
            this.libraryRepository = libraryRepository;
            this.errorPopupFactory = errorPopupFactory;
            this.confirmPopupFactory = confirmPopupFactory;
            this.cacheManager = cacheManager;
            this.oAuthAuthorizer = oAuthAuthorizer;
            this.saveLoadLessonService = saveLoadLessonService;

            // Forwards the repository's event, so subscribers of this class see uploads, edits and
            // removals made through LibraryRepository.
            libraryRepository.LibraryChanged += () => LibraryChanged?.Invoke();
        }

        /// <summary>
        /// Cache ids join a prefix and the id. For example, lesson 42 becomes "lesson_42" and video
        /// 42 becomes "media_42", so a lesson and a video with the same id never share a cache
        /// entry.
        /// </summary>
        public static string GetLessonCacheID(long id) => LessonCachePrefix + id;
        public static string GetMediaCacheID(long id) => MediaCachePrefix + id;

        /// <summary>
        /// Only items with no cached file yet are unselected; anything that finished downloading
        /// before the cancel stays preloaded. Each undo raises PreloadChanged once per item.
        /// </summary>
        public async Task CancelCurrentSync() {
            hideErrorPopup = true;
            cacheManager.CancelCurrentSync();

            foreach (var id in PlayerPrefsPreloadSelector.GetPreloadedLessons()) {
                if (!cacheManager.TryGetCachedFilePath(GetLessonCacheID(id), out string _)) {
                    UndoPreloadLesson(id);
                }
            }

            foreach (var id in PlayerPrefsPreloadSelector.GetPreloadedMedia(false)) {
                if (!cacheManager.TryGetCachedFilePath(GetMediaCacheID(id), out string _)) {
                    UndoPreloadVideo(id);
                }
            }
        }

        /// <summary>
        /// A lesson is playable only if it has at least one video and every one of its videos is in
        /// the preloaded media list. The first video missing from that list returns false. A
        /// NotFoundException from the lesson lookup or any video lookup also gives false, while
        /// other exceptions propagate to the caller.
        /// </summary>
        public async Task<bool> LessonCanBePlayed(long lessonId) {
            try {
                var details = await libraryRepository.GetLessonDetailsAsync(lessonId);
                if (!details.video_files.Any()) return false;

                foreach (var video in details.video_files) {
                    await libraryRepository.GetVideoDetailsFileAsync(video);
                    if (!PlayerPrefsPreloadSelector.GetPreloadedMedia(true).Contains(video)) {
                        return false;
                    }
                }
                return true;

            } catch (NotFoundException) {
                return false;
            }
        }

        /// <summary>
        /// SaveLoadLessonService is resolved lazily on its first Value access. The shared videos
        /// are handed to ReplaceVideos before the library refresh is raised. Each caught exception
        /// type gets its own popup, after which the method returns normally.
        /// </summary>
        public async Task AddSharedContent(string shareCode) {
            try {
                var response = await libraryRepository.AddSharedContent(shareCode);
                await saveLoadLessonService.Value.ReplaceVideos(response);
                libraryRepository.ForceUpdateLibrary();
            } catch (NotFoundException e) {
                Debug.LogError(e);
                errorPopupFactory.Create($"Helaas is er geen les gevonden met de share code '{shareCode}'.");
            } catch (WebException e) {
                Debug.LogError(e);
                errorPopupFactory.Create("Helaas is het niet gelukt om de les toe te voegen. Probeer het later opnieuw.");
            } catch (UnauthorizedAccessException e) {
                Debug.LogError(e);
                errorPopupFactory.Create("De applicatie heeft geen toegang tot het bestandensysteem.");
            } catch (IOException e) {
                Debug.LogError(e);
                errorPopupFactory.Create("Helaas is het niet gelukt om de les toe te voegen. Probeer het later opnieuw.");
            }
        }

        public async Task<ShareResponse> ShareLesson(long lessonId) {
            try {
                return await libraryRepository.ShareLesson(lessonId);
            } catch(WebException e) {
                Debug.LogError(e);
                errorPopupFactory.Create("Helaas is het niet gelukt om de les te delen. Probeer het later opnieuw.");
            }

            // After a WebException the caller gets an empty ShareResponse, not null.
            return new ShareResponse();
        }

        public async Task DeleteSharecode(long lessonId) {
            try {
                await libraryRepository.DeleteSharecode(lessonId);
            } catch (WebException e) {
                Debug.LogError(e);
                errorPopupFactory.Create("Helaas is het niet gelukt om de les te verwijderen. Probeer het later opnieuw.");
            }
        }

        /// <summary>
        /// A WebException whose message is exactly "Received no data in response" shows no popup;
        /// the library is refreshed instead, as after a finished upload. Any other WebException, a
        /// cancellation, an IO failure or an access failure shows a popup.
        /// </summary>
        public async Task AddNewVideoAsync(FileInfo fileInfo, string title, bool isPublic, Action<float> progressUpdateAction) {
            try {
                await libraryRepository.AddNewVideoAsync(fileInfo, title, isPublic ? VideoFile.VisibilityChoicesEnum.Public : VideoFile.VisibilityChoicesEnum.Private, progressUpdateAction);
            }
            catch (WebException e) when (e.Message == "Received no data in response")
            {
                Debug.LogError(e);

                libraryRepository.ForceUpdateLibrary();
            }
            catch (WebException e)
            {
                Debug.LogError(e);

                errorPopupFactory.Create("Helaas is het niet gelukt om de video te uploaden. Probeer het later opnieuw.");                
            }
            catch(TaskCanceledException e) {
                Debug.LogError(e);

                errorPopupFactory.Create("Helaas is het niet gelukt om de video te uploaden. Probeer het later opnieuw.");
            }
            catch (IOException e) {
                Debug.LogError(e);

                errorPopupFactory.Create("Helaas is het niet gelukt om de video te uploaden. Probeer het later opnieuw.");
            }
            catch (UnauthorizedAccessException e) {
                Debug.LogError(e);

                errorPopupFactory.Create("De applicatie heeft geen toegang tot het bestandensysteem.");
            }
        }

        public async Task UpdateVideoAsync(long id, string title, bool isPublic)
        {
            try
            {
                await libraryRepository.UpdateVideoAsync(id, title, isPublic ? VideoFile.VisibilityChoicesEnum.Public : VideoFile.VisibilityChoicesEnum.Private);
            }
            catch (WebException e)
            {
                Debug.LogError(e);

                errorPopupFactory.Create("Helaas is het niet gelukt om de video aan te passen. Probeer het later opnieuw.");
            }
        }

        public async Task RemoveVideoAsync(long id) {
            try {
                await libraryRepository.RemoveVideoAsync(id);
            } catch (WebException e) {
                Debug.LogError(e);

                errorPopupFactory.Create("Helaas is het niet gelukt om de video te verwijderen. Probeer het later opnieuw.");
            }

            // Runs even when the server delete failed, so the video always leaves the local
            // preload selection.
            PlayerPrefsPreloadSelector.RemovePreloadedMedia(id);
        }

        public async Task RemoveLessonAsync(long id) {
            try {
                await libraryRepository.RemoveLesson(id);
            } catch (WebException e) {
                Debug.LogError(e);
                
                errorPopupFactory.Create("Helaas is het niet gelukt om de les te verwijderen. Probeer het later opnieuw.");
            }

            // Runs even when the server delete failed, so the lesson always leaves the local
            // preload selection.
            PlayerPrefsPreloadSelector.RemovePreloadedLesson(id);
        }

        public async Task<InlineResponse2006> GetVideos(int page) {
            try {
                return await libraryRepository.GetVideosAsync(page);
            } catch (WebException e) {
                Debug.LogError(e);
                
                errorPopupFactory.Create("Helaas is het niet gelukt om de video lijst op te halen. Probeer het later opnieuw.");
            }
            // Empty fallback page, so callers receive an object after a failed fetch instead of an
            // exception.
            return new InlineResponse2006(0, 0, 0, 100, null);
        }

        /// <summary>
        /// Videos are fetched one at a time, in selection order. GetVideo turns a failed fetch into
        /// an empty VideoFileDetailsBody plus a popup, so the list can contain empty entries and
        /// show one popup per failure.
        /// </summary>
        public async Task<IEnumerable<VideoFileDetailsBody>> GetPreloadedVideos() {
            List<VideoFileDetailsBody> videos = new List<VideoFileDetailsBody>();
            foreach (var id in PlayerPrefsPreloadSelector.GetPreloadedMedia(true)) {
                videos.Add(await GetVideo(id));
            }

            return videos;
        }

        /// <summary>
        /// Answers only from the local cache. False means the file is not downloaded yet,
        /// regardless of the preload selection.
        /// </summary>
        public bool TryGetVideoFile(long id, out string filePath) {
            var cacheID = GetMediaCacheID(id);

            return cacheManager.TryGetCachedFilePath(cacheID, out filePath);
        }

        public bool TryGetLessonFile(long id, out string filePath) {
            var cacheID = GetLessonCacheID(id);

            return cacheManager.TryGetCachedFilePath(cacheID, out filePath);
        }

        public async Task<VideoFileDetailsBody> GetVideo(long id) {
            try {
                return await libraryRepository.GetVideoAsync(id);
            } catch (WebException e) {
                Debug.LogError(e);
                
                errorPopupFactory.Create("Helaas is het niet gelukt om de video details te downloaden. Probeer het later opnieuw.");
            }
            return new VideoFileDetailsBody();
        }

        public async Task<InlineResponse2004> GetContent(int page) {
            try {
                return await libraryRepository.GetLessonsAsync(page);
            } catch (WebException e) {
                Debug.LogError(e);
                
                errorPopupFactory.Create("Helaas is het niet gelukt om de les details te downloaden. Probeer het later opnieuw.");
            }
            return new InlineResponse2004(0, 0, 0, 100, null);
        }

        /// <summary>
        /// This is async void, so callers learn the outcome only through
        /// OnCacheSynchronizeComplete. A WebException while building the list is reported as an
        /// error, and no sync starts.
        /// </summary>
        public async void SynchronizeCache() {
            List<SimpleCachable> requiredCache;
            try {
                requiredCache = await GetRequiredCache();
            } catch (WebException e) {
                Debug.LogError(e);
                OnCacheSynchronizeComplete(true);
                return;
            }
            cacheManager.SynchronizeCache(requiredCache, OnCacheSynchronizeComplete);
        }

        /// <summary>
        /// PreloadChanged fires after the details fetch, whether the fetch succeeded or not.
        /// </summary>
        public async void PreloadLesson(long id) {
            Debug.Log($"Preload lesson {id}");

            PreloadLessonWithoutNotify(id);
            // Videos of a preloaded lesson are stored as forced media, kept apart from videos the
            // user chose, so undoing the lesson removes only what it added. Without its details the
            // lesson is unmarked again.
            try {
                PlayerPrefsPreloadSelector.AddForcedPreloadedMedia((await libraryRepository.GetLessonDetailsAsync(id)).video_files);
            } catch (WebException e) {
                Debug.LogError(e);
                PlayerPrefsPreloadSelector.RemovePreloadedLesson(id);
                errorPopupFactory.Create("Helaas is het niet gelukt om de les details te downloaden. Probeer het later opnieuw.");
            }

            PreloadChanged?.Invoke();
        }

        /// <summary>
        /// Records only the lesson. Its videos are not added as forced media, and no event fires.
        /// </summary>
        public void PreloadLessonWithoutNotify(long id) {
            PlayerPrefsPreloadSelector.AddPreloadedLesson(id);
        }

        public async void UndoPreloadLesson(long id) {
            Debug.Log($"Undo preload lesson {id}");

            UndoPreloadLessonWithoutNotify(id);
            // The lesson is unmarked and its cached file deleted before the details fetch, so the
            // undo holds even if that fetch fails.
            try {
                PlayerPrefsPreloadSelector.RemoveForcedPreloadedMedia((await libraryRepository.GetLessonDetailsAsync(id)).video_files);
            } catch (WebException e) {
                Debug.LogError(e);
            }
            
            PreloadChanged?.Invoke();
        }

        /// <summary>
        /// Deletes the lesson's cached file at once and unmarks the lesson. The lesson's forced
        /// media are left for UndoPreloadLesson to remove.
        /// </summary>
        public void UndoPreloadLessonWithoutNotify(long id) {
            cacheManager.ForceDeleteFile(GetLessonCacheID(id));
            PlayerPrefsPreloadSelector.RemovePreloadedLesson(id);
        }

        public async void PreloadVideo(long id) {
            Debug.Log($"Preload video {id}");

            PreloadVideoWithoutNotify(id);

            PreloadChanged?.Invoke();
        }

        public void PreloadVideoWithoutNotify(long id) {
            PlayerPrefsPreloadSelector.AddPreloadedMedia(id);
        }

        /// <summary>
        /// Unlike a lesson undo, no cached file is deleted here; only the selection changes.
        /// </summary>
        public void UndoPreloadVideo(long id) {
            Debug.Log($"Undo preload video {id}");

            UndoPreloadVideoWithoutNotify(id);

            PreloadChanged?.Invoke();
        }

        public void UndoPreloadVideoWithoutNotify(long id) {
            PlayerPrefsPreloadSelector.RemovePreloadedMedia(id);
        }

        /// <summary>
        /// A successful run does nothing. On an error, one popup is skipped if a cancel asked for
        /// it. Otherwise a confirm popup offers SynchronizeCache as the retry, and the retry
        /// rebuilds the list from the selection as it is then.
        /// </summary>
        private void OnCacheSynchronizeComplete(bool error) {
            if (error) {
                if(hideErrorPopup) {
                    hideErrorPopup = false;
                    return;
                }

                confirmPopupFactory.Create("Fout", "Er trad een probleem op bij het download van (een deel van) de aangevinkte bibliotheek onderdelen. Wil je het opnieuw proberen?", SynchronizeCache);
            }
        }

        /// <summary>
        /// Builds the list in three passes: preloaded lessons, chosen media and forced media.
        /// Details are fetched for each item first, so an item the server reports as not found is
        /// removed from its selection instead of being listed. Any other exception leaves the
        /// method and reaches SynchronizeCache, where a WebException is reported as a failed sync.
        /// </summary>
        private async Task<List<SimpleCachable>> GetRequiredCache() {
            List<long> preloadLessons = PlayerPrefsPreloadSelector.GetPreloadedLessons();
            List<long> preloadMedia = PlayerPrefsPreloadSelector.GetPreloadedMedia(false);
            List<long> forcePreloadedMedia = PlayerPrefsPreloadSelector.GetForcedPreloadedMedia();
            List<SimpleCachable> requiredCache = new List<SimpleCachable>(preloadLessons.Count + preloadMedia.Count);

            foreach (var lessonId in preloadLessons) {
                try {
                    // The details are discarded. The call only confirms that the lesson still
                    // exists, while the file itself comes from the lesson download URL.
                    _ = await libraryRepository.GetLessonDetailsAsync(lessonId);
                    requiredCache.Add(new SimpleCachable(new CachableFile(
                        GetLessonCacheID(lessonId),
                        ApiService.GetLessonDownloadUrl(lessonId).AbsoluteUri,
                        ".zip",
                        0L,
                        DateTimeOffset.UnixEpoch.ToUnixTimeMilliseconds())));
                } catch (NotFoundException) {
                    Debug.Log($"Remove cached lesson {lessonId} because it is found anymore");
                    PlayerPrefsPreloadSelector.RemovePreloadedLesson(lessonId);
                }
            }

            foreach (var videoId in preloadMedia) {
                try {
                    VideoFileDetailsBody details = await libraryRepository.GetVideoDetailsFileAsync(videoId);

                    // The video is downloaded from the URL in the details' Video field and stored
                    // with a .mp4 extension under its media cache id.
                    requiredCache.Add(new SimpleCachable(new CachableFile(
                        GetMediaCacheID(videoId),
                        details.Video,
                        ".mp4",
                        0L,
                        DateTimeOffset.UnixEpoch.ToUnixTimeMilliseconds())));
                } catch (NotFoundException) {
                    Debug.Log($"Remove cached video {videoId} because it is found anymore");

                    PlayerPrefsPreloadSelector.RemovePreloadedMedia(videoId);
                }
            }

            foreach (var videoId in forcePreloadedMedia) {
                try {
                    VideoFileDetailsBody details = await libraryRepository.GetVideoDetailsFileAsync(videoId);

                    requiredCache.Add(new SimpleCachable(new CachableFile(
                        GetMediaCacheID(videoId),
                        details.Video,
                        ".mp4",
                        0L,
                        DateTimeOffset.UnixEpoch.ToUnixTimeMilliseconds())));
                } catch (NotFoundException) {
                    Debug.Log($"Remove cached video {videoId} because it is found anymore");

                    // Forced media are removed through the list-based call, so the single id is
                    // wrapped in an array.
                    PlayerPrefsPreloadSelector.RemoveForcedPreloadedMedia(new[] { videoId });
                }
            }

            return requiredCache;
        }
    }
}
