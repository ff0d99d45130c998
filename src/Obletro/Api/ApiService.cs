/*
 * Wraps the content server's HTTP endpoints for login, lessons, video files, users and share codes
 * as async methods. Each method builds an absolute URI from the shared base URI plus a route. It
 * then hands that URI to a single AuthenticatedWebRequest instance, which holds the bearer token
 * set through LoginAsync or SetBearerToken. Calls made before a token is set go out without one.
 * Responses come back as the model types, and uploads report progress through a callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Obletro.Data.Api.Model;
using TalviRen.Caching;
using Zenject;

namespace Obletro.Api
{
    using UnityEngine;

    public class ApiService : MonoBehaviour
    {
        /// <summary>
        /// Zenject fills this in after construction, so it is null until injection has run, and
        /// SetBearerToken depends on it.
        /// </summary>
        [Inject]
        private CacheManager cacheManager;
        /// <summary>
        /// There is one request helper per service instance, and a token set on it applies to every
        /// later call through this service.
        /// </summary>
        private readonly AuthenticatedWebRequest webRequest = new AuthenticatedWebRequest();

        /// <summary>
        /// This is read once when the type initialises, and the environment variable takes
        /// precedence over the built-in address. Routes without a leading slash resolve under the
        /// base URI's path, while routes starting with a slash replace that path. With a root base
        /// path, both forms give the same URL.
        /// </summary>
        private static readonly Uri BaseUri = new Uri(Environment.GetEnvironmentVariable("OBLETRO_API_URL") ?? "https://api.showplayer.example/");

        public ApiService()
        {
        }

        /// <summary>
        /// This is static so callers can build the link without an instance. For id 42 it yields
        /// the base URI followed by content/42/download/.
        /// </summary>
        public static Uri GetLessonDownloadUrl(long id)
        {
            return new Uri(BaseUri, $"content/{id}/download/");
        }

        /// <summary>
        /// It posts the login body, then passes response.Access to SetBearerToken before returning
        /// the whole response, so later calls through this instance carry that token.
        /// </summary>
        public async Task<InlineResponse200> LoginAsync()
        {
            var uri = new Uri(BaseUri, "login");

            var loginBody =new LoginBody(email: "viewer@showplayer.example", password: "PASSWORD_PLACEHOLDER");
            var response = await webRequest.PostRequest<LoginBody, InlineResponse200>(uri, loginBody);
            SetBearerToken(response.Access);
            return response;
        }
        
        /// <summary>
        /// This updates the request helper and then the cache manager with the same token, so the
        /// two stay in step.
        /// </summary>
        public void SetBearerToken(string token)
        {
            webRequest.SetBearer(token);
            cacheManager.SetBearerToken(token);
        }

        public async Task<ContentDetailsBody> GetLessonDetailsAsync(long lessonId)
        {
            var uri = new Uri(BaseUri, $"content/{lessonId}/");
            return await webRequest.GetRequest<ContentDetailsBody>(uri);
        }

        /// <summary>
        /// The page defaults to 1 and is sent as a query string; for page 2 the path is
        /// /content/video360/?page=2.
        /// </summary>
        public async Task<InlineResponse2004> GetAllLessonsAsync(int page = 1)
        {
            var uri = new Uri(BaseUri, $"/content/video360/?page={page}");
            return await webRequest.GetRequest<InlineResponse2004>(uri);
        }

        public async Task<InlineResponse2006> GetAllVideoFiles(int page = 1)
        {
            var uri = new Uri(BaseUri, $"/content/video-file/?page={page}");
            return await webRequest.GetRequest<InlineResponse2006>(uri);
        }

        public async Task<VideoFileDetailsBody> GetVideoAsync(long id)
        {
            var uri = new Uri(BaseUri, $"/content/video-file/{id}/");
            return await webRequest.GetRequest<VideoFileDetailsBody>(uri);
        }

        public async Task DeleteVideo360Async(long? id)
        {
            var uri = new Uri(BaseUri, $"content/video360/{id}/");
            await webRequest.DeleteRequest(uri);
        }

        public async Task<Video360ListResponse> CreateVideo360Async(Video360CreateBody contentCreateBody)
        {
            var uri = new Uri(BaseUri, $"content/video360/");
            return await webRequest.PostRequest<Video360CreateBody, Video360ListResponse>(uri, contentCreateBody);
        }

        public async Task<Video360ListResponse> PutVideo360Async(long contentId,
            Video360CreateBody contentCreateBody)
        {
            var uri = new Uri(BaseUri, $"content/{contentId}");
            return await webRequest.PutRequest<Video360CreateBody, Video360ListResponse>(uri, contentCreateBody);
        }

        /// <summary>
        /// The dictionary is sent as form fields, and the file goes under the field name video.
        /// Visibility is sent as the enum member's name in lower case, and progressUpdateAction is
        /// passed straight to the helper.
        /// </summary>
        public async Task<VideoFile> UploadVideoAsync(FileInfo fileInfo, string title, VideoFile.VisibilityChoicesEnum visibility, Action<float> progressUpdateAction)
        {
            var data = new Dictionary<string, string>();
            data.Add("visibility", visibility.ToString().ToLower());
            data.Add("title", title);
            
            var uri = new Uri(BaseUri, $"/content/video-file/");
            return await webRequest.PostUploadRequest<VideoFile>(uri, data, "video", fileInfo, progressUpdateAction);
        }

        /// <summary>
        /// This sends the same two fields as the upload but no file, as a PUT to the video's own
        /// route.
        /// </summary>
        public async Task<VideoFile> UpdateVideoAsync(long id, string title, VideoFile.VisibilityChoicesEnum visibility)
        {
            var data = new Dictionary<string, string>();
            data.Add("visibility", visibility.ToString().ToLower());
            data.Add("title", title);
            
            var uri = new Uri(BaseUri, $"/content/video-file/{id}/");

            return await webRequest.PutRequest<VideoFile>(uri, data);
        }

        /// <summary>
        /// The file goes under the field name files into an existing lesson, with no form fields;
        /// the empty dictionary only satisfies the helper's parameter.
        /// </summary>
        public async Task<InlineResponse2003> UploadLessonAsync(long lessonId, FileInfo fileInfo, Action<float> progressUpdateAction)
        {
            var uri = new Uri(BaseUri, $"/content/video360/{lessonId}/upload/");

            var data = new Dictionary<string, string>();
            return await webRequest.PostUploadRequest<InlineResponse2003>(uri, data, "files", fileInfo, progressUpdateAction);
        }

        public async Task DeleteVideoAsync(long contentId)
        {
            var uri = new Uri(BaseUri, $"content/video-file/{contentId}/");
            await webRequest.DeleteRequest(uri);
        }

        public async Task<VideoFileDetailsBody> GetVideoDetailsAsync(long id)
        {
            var uri = new Uri(BaseUri, $"/content/video-file/{id}/");
            return await webRequest.GetRequest<VideoFileDetailsBody>(uri);
        }

        /// <summary>
        /// The caller supplies the full URI and the local path that the helper writes to.
        /// </summary>
        public async Task DownloadFileAsync(Uri uri, string downloadTarget)
        {
            await webRequest.Download(uri, downloadTarget);
        }

        public async Task<Texture2D> DownloadTextureAsync(Uri uri)
        {
            return await webRequest.DownloadTexture(uri);
        }

        public async Task DownloadLessonAsync(long id, string downloadTarget)
        {
            var uri = new Uri(BaseUri, $"/content/video360/{id}/download/");
            await webRequest.Download(uri, downloadTarget);
        }

        /// <summary>
        /// This does not call SetBearerToken, so the caller must apply any token from the response
        /// itself.
        /// </summary>
        public async Task<InlineResponse2001> GetRefreshToken(TokenRefreshBody tokenRefreshBody)
        {
            var uri = new Uri(BaseUri, "/token/refresh/");
            return await webRequest.PostRequest<TokenRefreshBody, InlineResponse2001>(uri, tokenRefreshBody);
        }

        public async Task<User> GetUser()
        {
            var uri = new Uri(BaseUri, $"/users/me/");
            return await webRequest.GetRequest<User>(uri);
        }

        public async Task<InlineResponse2009> FindUsers(string searchTerm)
        {
            // The search term is percent-escaped so characters like spaces or & stay part of the
            // value; "a b" becomes a%20b.
            var uri = new Uri(BaseUri, "/users/?search=" + Uri.EscapeDataString(searchTerm));
            return await webRequest.GetRequest<InlineResponse2009>(uri);
        }

        /// <summary>
        /// This is the same route that DeleteSharecode sends a DELETE to; here it is a POST with no
        /// body.
        /// </summary>
        public async Task<ShareResponse> ShareLesson(long lessonId)
        {
            var uri = new Uri(BaseUri, $"/content/video360/{lessonId}/share/");
            return await webRequest.PostRequest<ShareResponse>(uri);
        }

        public async Task DeleteSharecode(long lessonId)
        {
            var uri = new Uri(BaseUri, $"/content/video360/{lessonId}/share/");
            await webRequest.DeleteRequest(uri);
        }

        /// <summary>
        /// The share code becomes a path segment as given; for code ab12 the path is
        /// /content/video360/library/ab12/.
        /// </summary>
        public async Task<AddShareResponse> AddSharedContent(string shareCode)
        {
            var uri = new Uri(BaseUri, "/content/video360/library/" + shareCode + "/");
            return await webRequest.PostRequest<AddShareResponse>(uri);
        }
    }
}
