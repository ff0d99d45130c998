/*
 * Loads an image file into a Texture2D and passes it to a callback, either at once from disk or
 * over a few frames through a UnityWebRequest coroutine.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace TalviRen.VideoPlayer
{
    public class ImageDownloader : SingletonBehaviour<ImageDownloader>
    {
        public delegate void ImageDownloadCallback(Texture2D tex);

        public override void OnAwake()
        {
            base.OnAwake();
        }

        public override void OnGODestroy()
        {
            base.OnGODestroy();
        }

        /// <summary>
        /// With isLocal true, the callback runs before this method returns; otherwise it runs on a
        /// later frame from the coroutine.
        /// </summary>
        public void GetImage(string path, ImageDownloadCallback callback, bool isLocal = true)
        {
            if (isLocal)
            {
                GetImageLocally(path, callback);
            }
            else
            {
                StartCoroutine(GetImageRoutine(path, callback));
            }
        }

        private IEnumerator GetImageRoutine(string path, ImageDownloadCallback callback)
        {
            using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture("file://" + path))
            {
                yield return uwr.SendWebRequest();

                // On a network error the request is only logged and the callback is not invoked.
                if (uwr.isNetworkError)
                {
                    Debug.Log("UnityMediaPlayer:DownloadTexture    encountered error loading image " + uwr.error);
                }
                else if (uwr.isDone)
                {
                    Texture2D tex = DownloadHandlerTexture.GetContent(uwr);

                    callback?.Invoke(tex);

                    uwr.Dispose();
                }
            }
        }

        private void GetImageLocally(string path, ImageDownloadCallback callback)
        {
            byte[] fileData = File.ReadAllBytes(path);
            // 2x2 is a placeholder size; LoadImage replaces it with the decoded image's
            // dimensions.
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(fileData);
            callback?.Invoke(texture);
        }
    }
}
