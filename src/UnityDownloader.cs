/*
 * Downloads files one at a time inside Unity, without the Android library. Enqueue records each
 * download in the shared downloads map and appends it to queue. Whenever no coroutine is running,
 * Update starts one for the first Queued entry. That coroutine reports progress until the status
 * leaves Downloading, while the completion and error callbacks drop the download from queue and
 * stop the coroutine so the next one can start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UnityDownloader : AUpdatingDownloader
{
    /// <summary>
    /// When true, any failed download makes PauseAll cancel the queued ones.
    /// </summary>
    [SerializeField]
    private bool pauseOnError = false;
    [SerializeField]
    private float progressInterval = 1;

    /// <summary>
    /// Downloads that are waiting or running, in enqueue order; downloads keeps every known
    /// download by id, including finished ones.
    /// </summary>
    private List<FileStreamDownload> queue = new List<FileStreamDownload>();
    private FileStreamDownload currentDownload;

    private Coroutine downloadRoutine;

    public override void Enqueue(FetchEnqueueAction enqueueAction,
        Dictionary<string, string> headers,
        string title, 
        string url, string outputPath, 
        UnityAction<AndroidJavaObject> onEnqueued, 
        UnityAction<AndroidJavaObject> onError)
    {
        // Blank input is rejected with a null error object before anything is recorded.
        if (string.IsNullOrWhiteSpace(url) || string.IsNullOrWhiteSpace(outputPath))
        {
            onError?.Invoke(null);
            return;
        }

        FileStreamDownload download = null;
        // A download with the same URL and path is replaced: the old entry leaves both collections
        // and a new one with a fresh id is added. If several entries match, the last one found is
        // replaced.
        foreach (FileStreamDownload downloaded in downloads.Values)
        {
            if (downloaded.Url.Equals(url) && downloaded.File.Equals(outputPath))
            {
                download = downloaded;
            }
        }
        
        if (download != null)
        {
            queue.Remove(download);
            downloads.Remove(download.Id);
        }

        var request = new FileStreamDownloadWebRequest(url, outputPath, headers);
        download 
            = new FileStreamDownload(title, request, OnDownloadComplete, OnDownloadError);

        downloads.Add(download.Id, download);
        download.OnAdded();
        OnAddedEvent?.Invoke(download);

        //enqueue
        queue.Add(download);
        download.OnEnqueued();
        // No Java request exists here, so onEnqueued receives null.
        onEnqueued?.Invoke(null);
        // The flag is true when the device has no network reachability.
        OnQueuedEvent?.Invoke(download, Application.internetReachability == NetworkReachability.NotReachable);
    }

    /// <summary>
    /// Queued downloads are cancelled rather than paused, so StartNextDownload skips them
    /// afterwards.
    /// </summary>
    public override void PauseAll()
    {
        StopDownloadRoutine();
        foreach (var download in queue)
        {
            download.Cancel();
        }
    }

    public override void ResumeAll()
    {
    }

    public override void RemoveAll()
    {
        foreach (FileStreamDownload download in downloads.Values)
        {
            download.Cancel();

            OnCancelledEvent?.Invoke(download);
            OnRemovedEvent?.Invoke(download);
        }
        downloads.Clear();
    }

    public override void RemoveAllWithStatus(FetchStatus status)
    {
        // Ids are collected and removed after the loop, because a Dictionary cannot change while
        // it is being enumerated; FetchStatus maps to Status by integer value.
        List<int> ids = new List<int>(downloads.Count);
        foreach (FileStreamDownload download in downloads.Values)
        {
            if (download.Status == (nl.ElraNo.Status)status)
            {
                download.Cancel();

                if (System.IO.File.Exists(download.File))
                {
                    System.IO.File.Delete(download.File);
                }

                OnCancelledEvent?.Invoke(download);
                OnRemovedEvent?.Invoke(download);

                ids.Add(download.Id);
            }
        }
        foreach (var id in ids)
        {
            queue.Remove(downloads[id] as FileStreamDownload);
            downloads.Remove(id);
        }
    }

    void Update()
    {
        if (queue.Count != 0 && downloadRoutine == null)
        {
            StartNextDownload();
        }
    }

    void StartNextDownload()
    {
        // Entries that are not Queued, such as cancelled ones, are skipped; if none is left,
        // nothing starts and Update tries again next frame.
        foreach (var download in queue)
        {
            if (download.Status == nl.ElraNo.Status.Queued)
            {
                StartDownload(download);
                return;
            }
        }
    }

    void OnDownloadComplete(FileStreamDownload download)
    {
        queue.Remove(download);
        StopDownloadRoutine();

        OnCompletedEvent?.Invoke(download);
    }

    void OnDownloadError(FileStreamDownload download, Error error)
    {
        queue.Remove(download);
        if (download == currentDownload)
        {
            StopDownloadRoutine();
        }

        OnErrorEvent?.Invoke(download, error);
        // Cancel runs after the error event; the status stays Failed, and the handler's Abort
        // deletes the partial file unless it has already aborted.
        download.Cancel();

        if (pauseOnError)
        {
            PauseAll();
        }
    }

    void StartDownload(FileStreamDownload download)
    {
        downloadRoutine = StartCoroutine(DownloadRoutine(download));
    }

    void StopDownloadRoutine()
    {
        if (downloadRoutine != null)
        {
            StopCoroutine(downloadRoutine);
            downloadRoutine = null;
            currentDownload = null;
        }
    }

    IEnumerator DownloadRoutine(FileStreamDownload download)
    {
        OnStartedEvent_incomplete?.Invoke(download);
        currentDownload = download;
        download.Start();

        while (download.Status == nl.ElraNo.Status.Downloading)
        {
            yield return new WaitForSecondsRealtime(progressInterval);

            if (download.Status == nl.ElraNo.Status.Downloading)
            {
                // Progress uses -1 for the ETA and the downloaded byte count as the last value.
                OnProgressEvent?.Invoke(download, -1, download.Downloaded);
            }
        }

        // Reached when the status changes without a callback stopping the coroutine, for example
        // after RemoveAll cancels the download, so Update can start the next one.
        downloadRoutine = null;
    }
}
