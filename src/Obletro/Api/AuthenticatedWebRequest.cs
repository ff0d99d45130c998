/*
 * Wraps UnityWebRequest for calls to the content server. Each public method builds a request for
 * its verb and body, hands it to Send, and, when it returns a value, parses the answer with
 * ReadResponse. Send adds the Authorization header from the token stored by SetBearer, waits for
 * completion and turns failures into exceptions. The token is shared state: requests sent before
 * SetBearer, or after a null or empty token was set, go out without the header. Every request sits
 * in a using block, so it is disposed whether the method returns or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Obletro.Api
{
    /// <summary>
    /// Sends requests to the content server with the bearer token set last. Network failures and
    /// error statuses throw WebException, a 404 throws NotFoundException, and an empty body where
    /// one was expected throws WebException("Received no data in response").
    /// </summary>
    public class AuthenticatedWebRequest
    {
        /// <summary>
        /// Shared by every ReadResponse failure, so an answer with a blank body always carries this
        /// one message.
        /// </summary>
        private const string NoDataMessage = "Received no data in response";

        /// <summary>
        /// Read by Send when each request goes out, so a new token affects only requests sent after
        /// SetBearer.
        /// </summary>
        private string bearer;

        public void SetBearer(string token)
        {
            bearer = token;
        }

        public async Task<TResponse> GetRequest<TResponse>(Uri uri)
        {
            using (var request = UnityWebRequest.Get(uri.AbsoluteUri))
            {
                await Send(request);
                return ReadResponse<TResponse>(request);
            }
        }

        public async Task<TResponse> PostRequest<TResponse>(Uri uri)
        {
            // Without an upload handler this POST carries no body; the buffer handler keeps the
            // answer for ReadResponse.
            using (var request = new UnityWebRequest(uri.AbsoluteUri, "POST", new DownloadHandlerBuffer(), null))
            {
                await Send(request);
                return ReadResponse<TResponse>(request);
            }
        }

        public async Task<TResponse> PostRequest<TBody, TResponse>(Uri uri, TBody body)
        {
            using (var request = new UnityWebRequest(uri.AbsoluteUri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(ToJsonBytes(body))))
            {
                // Headers have to be set before Send starts the request, which is why this comes
                // first.
                request.SetRequestHeader("Content-Type", "application/json");
                await Send(request);
                return ReadResponse<TResponse>(request);
            }
        }

        public async Task<TResponse> PutRequest<TBody, TResponse>(Uri uri, TBody body)
        {
            using (var request = UnityWebRequest.Put(uri.AbsoluteUri, ToJsonBytes(body)))
            {
                request.SetRequestHeader("Content-Type", "application/json");
                await Send(request);
                return ReadResponse<TResponse>(request);
            }
        }

        /// <summary>
        /// Sends the fields as a url-encoded form.
        /// </summary>
        public async Task<TResponse> PutRequest<TResponse>(Uri uri, Dictionary<string, string> data)
        {
            // Joins percent-escaped key=value pairs with &; a null value is sent as empty. For
            // example, {a: "x y", b: null} gives a=x%20y&b=.
            var form = string.Join("&", data.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? string.Empty)));

            using (var request = UnityWebRequest.Put(uri.AbsoluteUri, Encoding.UTF8.GetBytes(form)))
            {
                request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
                await Send(request);
                return ReadResponse<TResponse>(request);
            }
        }

        /// <summary>
        /// Sends the fields and the file as a multipart form; progressUpdateAction gets the upload
        /// progress from 0 to 1 every frame, ending with 1.
        /// </summary>
        public async Task<TResponse> PostUploadRequest<TResponse>(Uri uri, Dictionary<string, string> data, string fileField, FileInfo fileInfo, Action<float> progressUpdateAction)
        {
            var sections = new List<IMultipartFormSection>();
            foreach (var pair in data)
            {
                sections.Add(new MultipartFormDataSection(pair.Key, pair.Value));
            }

            // The whole file is read into memory before sending, and it is added after the text
            // fields, so it is the last part of the form.
            sections.Add(new MultipartFormFileSection(fileField, File.ReadAllBytes(fileInfo.FullName), fileInfo.Name, "application/octet-stream"));

            using (var request = UnityWebRequest.Post(uri.AbsoluteUri, sections))
            {
                await Send(request, progressUpdateAction);
                // The polling loop in Send stops as soon as the operation is done, so it may never
                // report the final value; this call guarantees the callback ends at 1.
                progressUpdateAction?.Invoke(1f);
                return ReadResponse<TResponse>(request);
            }
        }

        public async Task DeleteRequest(Uri uri)
        {
            using (var request = UnityWebRequest.Delete(uri.AbsoluteUri))
            {
                await Send(request);
            }
        }

        public async Task Download(Uri uri, string downloadTarget)
        {
            // The body is written straight to downloadTarget and ReadResponse is not called, so an
            // empty answer does not throw here.
            using (var request = new UnityWebRequest(uri.AbsoluteUri, "GET", new DownloadHandlerFile(downloadTarget), null))
            {
                await Send(request);
            }
        }

        public async Task<Texture2D> DownloadTexture(Uri uri)
        {
            using (var request = UnityWebRequestTexture.GetTexture(uri.AbsoluteUri))
            {
                await Send(request);
                // Runs only after Send returned without throwing, so the texture is read from a
                // successful answer.
                return DownloadHandlerTexture.GetContent(request);
            }
        }

        private async Task Send(UnityWebRequest request, Action<float> uploadProgress = null)
        {
            // A null or empty token leaves the request without an Authorization header.
            if (!string.IsNullOrEmpty(bearer))
            {
                request.SetRequestHeader("Authorization", "Bearer " + bearer);
            }

            var operation = request.SendWebRequest();
            // With a progress callback, this reports progress and waits on Awaiters.NextFrame
            // until the operation is done. Without a callback the loop is skipped.
            while (uploadProgress != null && !operation.isDone)
            {
                uploadProgress(request.uploadProgress);
                await Awaiters.NextFrame;
            }

            await operation;

            // The checks run in a fixed order. A network failure comes first. A 404 is checked
            // before the general HTTP error, so it surfaces as NotFoundException rather than a
            // plain WebException; both are WebExceptions.
            if (request.isNetworkError)
            {
                throw new WebException($"{request.method} {request.url} failed: {request.error}", WebExceptionStatus.ConnectFailure);
            }

            if (request.responseCode == 404)
            {
                throw new NotFoundException($"{request.method} {request.url} not found");
            }

            if (request.isHttpError)
            {
                throw new WebException($"{request.method} {request.url} failed with {request.responseCode}: {request.error}", WebExceptionStatus.ProtocolError);
            }
        }

        private static byte[] ToJsonBytes<TBody>(TBody body)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
        }

        private static TResponse ReadResponse<TResponse>(UnityWebRequest request)
        {
            // A missing download handler gives null text, which is treated like a blank body.
            var text = request.downloadHandler?.text;
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new WebException(NoDataMessage);
            }

            // Json.NET maps the JSON keys through the DataMember names on the model types.
            return JsonConvert.DeserializeObject<TResponse>(text);
        }
    }
}
