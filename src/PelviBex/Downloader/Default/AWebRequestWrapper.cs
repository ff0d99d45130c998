/*
 * Builds a UnityWebRequest lazily through the subclass's CreateRequestObject and exposes start,
 * abort and error state; the request is created on the first read of Request, whether that read
 * comes from Start, Abort or a property.
 */
using UnityEngine.Networking;

namespace PelviBex.Downloader.Default
{
    public abstract class AWebRequestWrapper
    {
        public string Url { get; protected set; }
        /// <summary>
        /// False until a request exists; after that it is true on a network or HTTP error.
        /// </summary>
        public bool HasError => request != null && (request.isNetworkError || request.isHttpError);

        private UnityWebRequest request;
        public UnityWebRequest Request { 
            get 
            { 
                if (request == null)
                {
                    request = CreateRequestObject();
                }
                return request; 
            } 
            protected set
            {
                request = value;
            }
        }

        public AWebRequestWrapper(string url)
        {
            Url = url;
        }

        /// <summary>
        /// Aborts a request that is still held when the wrapper is garbage collected.
        /// </summary>
        ~AWebRequestWrapper()
        {
            request?.Abort();
        }

        public UnityWebRequestAsyncOperation Start()
        {
            return Request.SendWebRequest();
        }

        public virtual void Abort()
        {
            Request.Abort();
        }

        protected abstract UnityWebRequest CreateRequestObject();
    }
}
