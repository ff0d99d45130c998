/*
 * Loading overlay that follows a downloader's progress events. It shows the current download's
 * percentage and, when several files are pending, which file of how many. Inject sets it up and
 * subscribes; Close unsubscribes and then destroys it. A cancel button appears only when a cancel
 * action was supplied.
 */
using System;
using Obletro.DeviceCommunication.Data;
using TMPro;
using UnityEngine;
using Zenject;
using System.Linq;

namespace Obletro.UI.Popup
{
    /// <summary>
    /// Whenever we are making a loading. We show a popup with the loading information in it
    /// straight on top of the menu.
    /// </summary>
    public class FullScreenLoadingPopup : MonoBehaviour
    {
        [SerializeField] private TMP_Text messageText;
        [SerializeField] private TMP_Text progressText;
        [SerializeField] private TMP_Text fileAmount;
        [SerializeField] private GameObject cancelButton;

        private DownloaderManager downloaderManager;
        /// <summary>
        /// Highest pending count seen so far. It never decreases, so the total stays fixed while
        /// files finish.
        /// </summary>
        private int totalFilesToDownload;
        private Action cancelAction;

        [Inject]
        public void Inject(string message, Canvas canvas, DownloaderManager downloaderManager, Action cancelAction)
        {
            this.downloaderManager = downloaderManager;
            this.cancelAction = cancelAction;

            messageText.text = message;
            progressText.text = string.Empty;
            fileAmount.text = string.Empty;
            transform.SetParent(canvas.transform, false);
            downloaderManager.Downloader.OnProgressEvent.AddListener(OnProgressChanged);

            // A null action hides the button, and Cancel then does nothing.
            cancelButton.SetActive(cancelAction != null);
        }

        public void Close()
        {
            // Unsubscribing before Destroy stops the downloader from calling into a destroyed
            // popup.
            downloaderManager.Downloader.OnProgressEvent.RemoveListener(OnProgressChanged);
            Destroy(gameObject);
        }

        public void Cancel() => cancelAction?.Invoke();

        private void OnProgressChanged(ADownload download, long etaInMilliseconds, long bytesPerSecond)
        {
            var pendingDownloads = CountPendingDownloads();

            // With 3 pending the total is 3 and the text is "1/3". With 2 pending it is "2/3".
            // With 0 pending the Min caps it at "3/3" instead of "4/3".
            totalFilesToDownload = Mathf.Max(totalFilesToDownload, pendingDownloads);

            // A single file shows no counter, only the percentage.
            if (totalFilesToDownload > 1)
                fileAmount.text = $"{Mathf.Min(totalFilesToDownload - pendingDownloads + 1, totalFilesToDownload)}/{totalFilesToDownload}";
            else
                fileAmount.text = string.Empty;
            
            progressText.text = $"{download.Progress}%";
        }
        
        /// <summary>
        /// A download counts as pending while its progress is below 100.
        /// </summary>
        private int CountPendingDownloads() => downloaderManager.Downloader.downloads.Count(d => d.Value.Progress < 100);

        /// <summary>
        /// Only the message and cancel action are factory arguments; the canvas and downloader
        /// manager come from the container.
        /// </summary>
        public class Factory : PlaceholderFactory<string, Action, FullScreenLoadingPopup>{ }
    }
}
