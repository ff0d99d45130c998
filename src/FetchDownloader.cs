/*
 * Implements the downloader through FetchHelper. Its listener callbacks only record events: each
 * wraps its arguments in an EventBlock and appends it to a locked queue. Update drains that queue
 * every frame, refreshing the downloads table and raising the matching UnityEvent. Titles given at
 * enqueue time wait by request id until the first event for that id is replayed. Consecutive
 * progress events for one download collapse into the newest. With pauseOnError set, an error
 * pauses everything and, for some codes, schedules a retry whose next queued callback resumes all
 * downloads.
 */
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.Events;

public class FetchDownloader : AUpdatingDownloader
{
    /// <summary>
    /// When true, any error pauses all downloads and may schedule an automatic retry, as handled in
    /// OnError.
    /// </summary>
    [SerializeField] private bool pauseOnError = true;

    /// <summary>
    /// Mirrors the listener callbacks one to one. DownloadBlockUpdated has no case in ResolveEvent,
    /// so it only refreshes the downloads table.
    /// </summary>
    private enum EventType
    {
			Added,
			Queued,
			WaitingForNetwork,
			Completed,
			Error,
			DownloadBlockUpdated,
			Started,
			Progress,
			Paused,
			Resumed,
			Cancelled,
			Removed,
			Deleted
    }

    /// <summary>
    /// Holds one callback's arguments until Update replays it. Each constructor fixes the event
    /// type for its argument shape, and fields it does not set keep their defaults.
    /// </summary>
    private class EventBlock
    {
        public readonly EventType EventType;
        public readonly AndroidJavaObject Download;
        public readonly AndroidJavaObject AndroidJavaObjectParameter;
        public readonly bool BoolParameter;
        public readonly long LongParameter1, LongParameter2;

        public EventBlock(EventType eventType, AndroidJavaObject download)
        {
            this.EventType = eventType;
            this.Download = download;
        }

        public EventBlock(AndroidJavaObject download, bool boolParameter)
        {
            this.EventType = EventType.Queued;
            this.Download = download;
            BoolParameter = boolParameter;
        }

        public EventBlock(AndroidJavaObject download, AndroidJavaObject androidJavaObjectParameter)
        {
            this.EventType = EventType.Error;
            this.Download = download;
            AndroidJavaObjectParameter = androidJavaObjectParameter;
        }

        /// <summary>
        /// Used for Started and DownloadBlockUpdated. The block count lands in LongParameter1,
        /// which ResolveEvent never reads for these types.
        /// </summary>
        public EventBlock(EventType eventType, AndroidJavaObject download, AndroidJavaObject androidJavaObjectParameter, int intParameter1)
        {
            this.EventType = eventType;
            this.Download = download;
            this.AndroidJavaObjectParameter = androidJavaObjectParameter;
            this.LongParameter1 = intParameter1;
        }

        public EventBlock(AndroidJavaObject download, long longParameter1, long longParameter2)
        {
            this.EventType = EventType.Progress;
            this.Download = download;
            this.LongParameter1 = longParameter1;
            this.LongParameter2 = longParameter2;
        }
    }

    private FetchHelper fetchHelper;

    /// <summary>
    /// Shared between the listener callbacks and Update, so every access goes through
    /// eventQueueLock.
    /// </summary>
    private List<EventBlock> eventQueue = new List<EventBlock>();
    private readonly object eventQueueLock = new object();

    /// <summary>
    /// Holds titles for requests whose id had no resolved event yet. ResolveEvent moves each title
    /// onto the download when that id is first seen, then drops the entry.
    /// </summary>
    private Dictionary<int, string> queuedTitles = new Dictionary<int, string>();

    /// <summary>
    /// Set when an automatic retry is queued. The next OnQueued callback then calls ResumeAll,
    /// which clears the flag again, as every other bulk operation also does.
    /// </summary>
    private bool resumeFromEnqueue = false;

    protected override void Awake()
    {
        base.Awake();

        // The helper must exist before RegisterListener, which registers this object's callbacks
        // on it.
        fetchHelper = new FetchHelper();
        RegisterListener();
    }

    private void OnDestroy()
    {
        Close();
    }

    /// <summary>
    /// Events are raised only here, once per frame, so listeners run from Update and not inside the
    /// helper's callbacks.
    /// </summary>
    private void Update()
    {
        ResolveEventQueue();
    }

    public void Close()
    {
        if (fetchHelper != null)
            fetchHelper.Close();
    }

    public override void Enqueue(FetchEnqueueAction enqueueAction, Dictionary<string, string> headers, string title, string url, string outputPath, UnityAction<AndroidJavaObject> onEnqueued, UnityAction<AndroidJavaObject> onError)
    {
        // Headers are only reported as unsupported; the request is still enqueued without them.
        if (headers != null)
            Debug.LogError("FetchDownloader does not currently support custom headers for requests.");

        fetchHelper.Enqueue(enqueueAction, url, outputPath, (AndroidJavaObject request) => {
                // The title is attached once the request id is known. It goes onto the existing
                // download if an event for that id was already resolved, or else it is parked in
                // queuedTitles. Dictionary.Add throws if a title for the same id is still parked.
                if (!string.IsNullOrWhiteSpace(title))
                {
                    var id = request.Call<int>("getId");
                    if (downloads.ContainsKey(id))
                        downloads[id].Title = title;
                    else
                        queuedTitles.Add(id, title);
                }

                onEnqueued?.Invoke(request);
            }, onError);
    }

    public override void RemoveAllWithStatus(FetchStatus status)
    {
        fetchHelper.RemoveAllWithStatus(status);
    }


    /// <summary>
    /// Each bulk operation clears resumeFromEnqueue, so a retry queued earlier no longer triggers a
    /// ResumeAll.
    /// </summary>
    public override void PauseAll()
    {
        resumeFromEnqueue = false;
        fetchHelper.PauseAutomaticRetries();
        fetchHelper.PauseAll();
    }

    public override void ResumeAll()
    {
        resumeFromEnqueue = false;
        fetchHelper.ResumeAll();
        fetchHelper.ResumeAutomaticRetries();
    }

    /// <summary>
    /// Cancels, then removes, then empties the local table. Nothing else removes entries from
    /// downloads, not even Removed or Deleted events.
    /// </summary>
    public override void RemoveAll()
    {
        resumeFromEnqueue = false;
        fetchHelper.CancelAll();
        fetchHelper.RemoveAll();
        downloads.Clear();
    }

    public void CancelAll()
    {
        resumeFromEnqueue = false;
        fetchHelper.CancelAll();
    }

    private void RegisterListener()
    {
        Debug.Log("Registering listener");
        fetchHelper.RegisterListener(new FetchHelper.DownloadFunc(OnAdded), new FetchHelper.QueuedFunc(OnQueued),
                new FetchHelper.DownloadFunc(OnWaitingForNetwork), new FetchHelper.DownloadFunc(OnCompleted),
                new FetchHelper.DownloadErrorFunc(OnError), new FetchHelper.DownloadBlockUpdatedFunc(OnDownloadBlockUpdated),
                new FetchHelper.StartedFunc(OnStarted), new FetchHelper.ProgressFunc(OnProgress),
                new FetchHelper.DownloadFunc(OnPaused), new FetchHelper.DownloadFunc(OnResumed),
                new FetchHelper.DownloadFunc(OnCancelled), new FetchHelper.DownloadFunc(OnRemoved), new FetchHelper.DownloadFunc(OnDeleted));
    }

    private void OnAdded(AndroidJavaObject download)
    {
        AddToQueue(new EventBlock(EventType.Added, download));
    }

    /// <summary>
    /// When OnError has scheduled a retry, this queued callback is the point where every download
    /// is resumed.
    /// </summary>
    private void OnQueued(AndroidJavaObject download, bool waitingOnNetwork)
    {
        AddToQueue(new EventBlock(download, waitingOnNetwork));

        if (resumeFromEnqueue)
            ResumeAll();
    }

    private void OnWaitingForNetwork(AndroidJavaObject download)
    {
        AddToQueue(new EventBlock(EventType.WaitingForNetwork, download));
    }

    private void OnCompleted(AndroidJavaObject download)
    {
        AddToQueue(new EventBlock(EventType.Completed, download));
    }

    /// <summary>
    /// The error is handled here as well as in ResolveEvent because the pause and the retry run
    /// right away on the callback, not on the next frame.
    /// </summary>
    private void OnError(AndroidJavaObject download, AndroidJavaObject error)
    {
        int errorValue = error.Get<int>("value");
        AddToQueue(new EventBlock(download, error));

        if (pauseOnError)
        {
            fetchHelper.PauseAll();
            var fetchDownload = new FetchDownload(download);
            // TryQueueForRetryDownload takes an ADownload, so the Java object is wrapped to read
            // its id.
            TryQueueForRetryDownload(fetchDownload, (Error)errorValue);
        }
    }

    private void OnDownloadBlockUpdated(AndroidJavaObject download, AndroidJavaObject downloadBlock, int totalBlocks)
    {
        AddToQueue(new EventBlock(EventType.DownloadBlockUpdated, download, downloadBlock, totalBlocks));
    }

    private void OnStarted(AndroidJavaObject download, AndroidJavaObject downloadBlocksList, int totalBlocks)
    {
        AddToQueue(new EventBlock(EventType.Started, download, downloadBlocksList, totalBlocks));
    }

    private void OnProgress(AndroidJavaObject download, long etaInMilliseconds, long downloadedBytesPerSecond)
    {
        var progress = download.Call<int>("getProgress");

        // A progress event replaces the last queued entry when that entry is progress for the same
        // id, so a burst of progress between frames reaches listeners as one event. Example:
        // progress A, progress A, then progress B leaves the second A followed by B.
        EventBlock eventBlock = new EventBlock(download, etaInMilliseconds, downloadedBytesPerSecond);
        bool replaceLast;
        lock (eventQueueLock)
        {
            // The check and the replacement below take the lock once, so Update cannot drain the
            // queue, nor another callback append, between the two.
            replaceLast = eventQueue.Count > 0 && eventQueue[eventQueue.Count - 1].EventType == EventType.Progress &&
                eventQueue[eventQueue.Count - 1].Download.Call<int>("getId") == download.Call<int>("getId");

            if (replaceLast)
            {
                eventQueue[eventQueue.Count - 1] = eventBlock;
            }
            else
            {
                AddToQueue(eventBlock);
            }
        }
    }

    private void OnPaused(AndroidJavaObject download)
    {
        AddToQueue(new EventBlock(EventType.Paused, download));
    }

    private void OnResumed(AndroidJavaObject download)
    {
        AddToQueue(new EventBlock(EventType.Resumed, download));
    }

    private void OnCancelled(AndroidJavaObject download)
    {
        // The file is deleted on the callback before the Cancelled event is queued, so listeners
        // see that event only after the file is gone.
        var file = download.Call<string>("getFile");

        if (File.Exists(file))
            File.Delete(file);

        AddToQueue(new EventBlock(EventType.Cancelled, download));
    }

    private void OnRemoved(AndroidJavaObject download)
    {
        AddToQueue(new EventBlock(EventType.Removed, download));
    }

    private void OnDeleted(AndroidJavaObject download)
    {
        AddToQueue(new EventBlock(EventType.Deleted, download));
    }

    private void AddToQueue(EventBlock eventBlock)
    {
        lock (eventQueueLock)
        {
            eventQueue.Add(eventBlock);
        }
    }

    /// <summary>
    /// Replays events in arrival order while holding the lock. A callback arriving during the
    /// replay waits, then appends after the Clear, so it is not lost.
    /// </summary>
    private void ResolveEventQueue()
    {
        lock (eventQueueLock)
        {
            foreach (var eventBlock in eventQueue)
            {
                ResolveEvent(eventBlock);
            }

            eventQueue.Clear();
        }
    }

    private void ResolveEvent(EventBlock eventBlock)
    {
        // Every event builds a fresh wrapper and stores it under its id, carrying the previous
        // title over. This way downloads holds the newest wrapper seen for each id.
        FetchDownload download = new FetchDownload(eventBlock.Download);
        int id = download.Id;
        if (downloads.ContainsKey(id))
        {
            download.Title = downloads[id].Title;
            downloads[id] = download;
        }
        else
        {
            // On the first event for an id, a title parked by Enqueue is moved onto the download
            // and its entry is removed.
            if (queuedTitles.ContainsKey(id))
            {
                download.Title = queuedTitles[id];
                queuedTitles.Remove(id);
            }

            downloads.Add(id, download);
        }

        switch (eventBlock.EventType)
        {
            default:
                break;
            case EventType.Added:
                OnAddedEvent?.Invoke(download);
                break;
            case EventType.Queued:
                OnQueuedEvent?.Invoke(download, eventBlock.BoolParameter);
                break;
            case EventType.WaitingForNetwork:
                OnWaitingForNetworkEvent?.Invoke(download);
                break;
            case EventType.Completed:
                OnCompletedEvent?.Invoke(download);
                break;
            case EventType.Error:
                OnErrorEvent?.Invoke(download, (Error)eventBlock.AndroidJavaObjectParameter.Get<int>("value"));
                break;
            case EventType.Started:
                OnStartedEvent_incomplete?.Invoke(download);
                break;
            case EventType.Progress:
                OnProgressEvent?.Invoke(download, eventBlock.LongParameter1, eventBlock.LongParameter2);
                break;
            case EventType.Paused:
                OnPausedEvent?.Invoke(download);
                break;
            case EventType.Resumed:
                OnResumedEvent?.Invoke(download);
                break;
            case EventType.Deleted:
                OnDeletedEvent?.Invoke(download);
                break;
            case EventType.Cancelled:
                OnCancelledEvent?.Invoke(download);
                break;
            case EventType.Removed:
                OnRemovedEvent?.Invoke(download);
                break;
        }
    }

    private bool TryQueueForRetryDownload(ADownload download, Error error)
    {
        // Only these six codes schedule a retry, and the flag set here makes the next OnQueued
        // resume all downloads. Any other code returns false and leaves everything paused.
        if (error == Error.ConnectionTimedOut || error == Error.UnknownHost || error == Error.HttpNotFound ||
            error == Error.EmptyResponseFromServer || error == Error.RequestNotSuccessful || error == Error.UnkownIOError)
        {
            int downloadId = download.Id;
            Debug.Log(BuildLogText(string.Format("Enqueueing download {0} for automatic retry", downloadId)));
            resumeFromEnqueue = true;
            fetchHelper.EnqueueAutomaticRetry(downloadId);
            return true;
        }
        return false;
    }

    private string BuildLogText(string text)
    {
        return "<color=#2D3091>[FetchDownloader]</color> " + text;
    }


    public void GetDownloadsWithStatus(FetchStatus status, UnityAction<List<FetchDownload>> callback)
    {
        // Turns the Java list in the helper's reply into new FetchDownload wrappers using size and
        // get. The local list shadows the downloads property, so the table itself is left
        // untouched.
        fetchHelper.GetDownloadsWithStatus(status, (AndroidJavaObject downloadsList)=> {
            int sizeOfDownloads = downloadsList.Call<int>("size");
            List<FetchDownload> downloads = new List<FetchDownload>();
            for (int i = 0; i < sizeOfDownloads; i++)
            {
                var currentDownload = downloadsList.Call<AndroidJavaObject>("get", i);
                downloads.Add(new FetchDownload(currentDownload));
            }

            callback?.Invoke(downloads);
        });
    }

    public void GetDownloadsWithStatus(List<FetchStatus> statuses, UnityAction<List<FetchDownload>> callback)
    {
        // Does the same conversion as the single-status overload, for a list of statuses.
        fetchHelper.GetDownloadsWithStatus(statuses, (AndroidJavaObject downloadsList) => {
            int sizeOfDownloads = downloadsList.Call<int>("size");
            List<FetchDownload> downloads = new List<FetchDownload>();
            for (int i = 0; i < sizeOfDownloads; i++)
            {
                var currentDownload = downloadsList.Call<AndroidJavaObject>("get", i);
                downloads.Add(new FetchDownload(currentDownload));
            }

            callback?.Invoke(downloads);
        });
    }
}

/// <summary>
/// Passed to FetchHelper.Enqueue as is. TryEnqueue uses ReplaceExisting to restart a download and
/// UpdateAccordingly to resume one.
/// </summary>
public enum FetchEnqueueAction
{
    Default = -1,
    ReplaceExisting = 0,
    IncrementFileName = 1,
    DoNotEnqueueIfExisting = 2,
    UpdateAccordingly = 3
}

    
/// <summary>
/// Values must stay in step with nl.ElraNo.Status, since callers cast between the two by number.
/// </summary>
public enum FetchStatus
{
    None = 0,
    Queued = 1,
    Downloading = 2,
    Paused = 3,
    Completed = 4,
    Cancelled = 5,
    Failed = 6,
    Removed = 7,
    Deleted = 8,
    Added = 9
}
