/*
 * Wraps ApiService for library content, and most methods forward a single call. Video uploads,
 * video edits, lesson creation and removals raise LibraryChanged afterwards, which
 * LibraryController passes on. Lesson and video details are memoised per id in two dictionaries.
 * GetLessonDetailsAsync and GetVideoDetailsFileAsync fill them on first request, and update,
 * upload and remove calls drop the affected entry. Downloads are written into
 * Application.persistentDataPath, and the method returns the written path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Obletro.Api;
using Obletro.Data.Api.Model;
using UnityEngine;
using Zenject;

namespace Obletro.Library {
    public class LibraryRepository {
        private readonly ApiService apiService;

        /// <summary>
        /// The detail caches live as long as this instance. Only update, upload and remove clear an
        /// entry, so other changes made on the server are not seen here.
        /// </summary>
        private readonly Dictionary<long, ContentDetailsBody> cachedLessonDetails = new Dictionary<long, ContentDetailsBody>();
        private readonly Dictionary<long, VideoFileDetailsBody> cachedVideoDetails = new Dictionary<long, VideoFileDetailsBody>();

        public event Action LibraryChanged;

        [Inject]
        public LibraryRepository(ApiService apiService) {
            this.apiService = apiService;
        }

        /// <summary>
        /// Raises no event; LibraryController calls ForceUpdateLibrary itself once the shared
        /// videos are stored.
        /// </summary>
        public async Task<AddShareResponse> AddSharedContent(string shareCode) {
			return await apiService.AddSharedContent(shareCode);
        }

        /// <summary>
        /// Raises LibraryChanged without any server call, for changes made outside this class.
        /// </summary>
        public void ForceUpdateLibrary() {
            LibraryChanged?.Invoke();
        }

        public async Task<ShareResponse> ShareLesson(long lessonId) {
            return await apiService.ShareLesson(lessonId);
        }

        public async Task DeleteSharecode(long lessonId) {
            await apiService.DeleteSharecode(lessonId);
        }

        /// <param name="progressUpdateAction">
        /// This method should take in a float between 0f and 1f
        /// indicating the progress of the file being uploaded
        /// </param>
        public async Task AddNewVideoAsync(FileInfo fileInfo, string title, VideoFile.VisibilityChoicesEnum visibility, Action<float> progressUpdateAction) {
            await apiService.UploadVideoAsync(fileInfo, title, visibility, progressUpdateAction);

            // Raised only after the upload completes. An exception from the upload skips it.
            LibraryChanged?.Invoke();
        }

        public async Task UpdateVideoAsync(long videoId, string title, VideoFile.VisibilityChoicesEnum visibility) {
            await apiService.UpdateVideoAsync(videoId, title, visibility);

            // Dropping the entry makes the next GetVideoDetailsFileAsync fetch the new title and
            // visibility.
            cachedVideoDetails.Remove(videoId);
            LibraryChanged?.Invoke();
        }

        public async Task<Video360ListResponse> AddNewLessonAsync(string title, List<long> usedVideos) {
            var response = await apiService.CreateVideo360Async(new Video360CreateBody(title) {
                VideoFiles = usedVideos
            });

            LibraryChanged?.Invoke();

            return response;
        }

        public async Task<InlineResponse2003> UploadLessonAsync(long lessonId, FileInfo fileInfo, Action<float> progressUpdateAction) {
            var response = await apiService.UploadLessonAsync(lessonId, fileInfo, progressUpdateAction);

            // Only the cached details are dropped; a lesson upload raises no LibraryChanged.
            cachedLessonDetails.Remove(lessonId);
            return response;
        }

        public async Task RemoveVideoAsync(long id) {
            await apiService.DeleteVideoAsync(id);

            cachedVideoDetails.Remove(id);
            LibraryChanged?.Invoke();
        }

        public async Task RemoveLesson(long id) {
            await apiService.DeleteVideo360Async(id);

            cachedLessonDetails.Remove(id);
            LibraryChanged?.Invoke();
        }

        public async Task<InlineResponse2006> GetVideosAsync(int page) {
            // Pages below 1, such as 0 or -3, are requested as page 1.
            return await apiService.GetAllVideoFiles(Math.Max(1, page));
        }

        /// <summary>
        /// Always asks the server. Only GetVideoDetailsFileAsync uses the detail cache.
        /// </summary>
        public async Task<VideoFileDetailsBody> GetVideoAsync(long id) {
            return await apiService.GetVideoAsync(id);
        }

        public async Task<InlineResponse2004> GetLessonsAsync(int page) {
            return await apiService.GetAllLessonsAsync(Math.Max(1, page));
        }

        /// <summary>
        /// A failed fetch throws before anything is stored, so the next call tries the server
        /// again.
        /// </summary>
        public async Task<VideoFileDetailsBody> GetVideoDetailsFileAsync(long id) {
            if (cachedVideoDetails.TryGetValue(id, out var videoDetails)) {
                return videoDetails;
            }

            videoDetails = await apiService.GetVideoDetailsAsync(id);
            cachedVideoDetails[id] = videoDetails;

            return videoDetails;
        }

        public async Task<string> DownloadVideoAsync(long videoId) {
            var videoDetails = await GetVideoDetailsFileAsync(videoId);

            // The local name is the last segment of the URL path. For example, a URL ending in
            // /media/clip.mp4 is saved as clip.mp4 in persistentDataPath.
            var uri = new Uri(videoDetails.Video);
            var fileName = Path.GetFileName(uri.LocalPath);
            var target = Path.Combine(Application.persistentDataPath, fileName);

            await apiService.DownloadFileAsync(uri, target);

            return target;
        }

        public async Task<string> DownloadLessonAsync(long lessonId) {
            // A new GUID per call gives each lesson download its own zip file, and nothing here
            // deletes it.
            var target = Path.Combine(Application.persistentDataPath, Guid.NewGuid() + ".zip");

            await apiService.DownloadLessonAsync(lessonId, target);

            return target;
        }

        public async Task<ContentDetailsBody> GetLessonDetailsAsync(long id) {
            if (cachedLessonDetails.TryGetValue(id, out var cachedLessonDetail)) {
                return cachedLessonDetail;
            }

            var lessonDetails = await apiService.GetLessonDetailsAsync(id);
            cachedLessonDetails[id] = lessonDetails;

            return lessonDetails;
        }
    }
}
