/*
 * Bridges C# to the Android Fetch download library through a Java helper class. Init builds a
 * Fetch instance from the current Unity activity and starts a Java retry thread bound to that
 * instance. Most later methods call the instance or the thread over JNI, and several store the
 * call's return value back into fetchInstance. Results arrive asynchronously through nested
 * AndroidJavaProxy classes, each implementing a named Java callback interface and forwarding its
 * call to a UnityAction. CountDownloads turns one such callback into a coroutine wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FetchHelper
{
    /// <summary>
    /// Unity routes a Java call on the named interface to the C# method of the same name, so call
    /// must keep that exact name and parameter list even though no C# code calls it.
    /// </summary>
    private class RequestFunc : AndroidJavaProxy
    {
        private UnityAction<AndroidJavaObject> callback;

        public RequestFunc(UnityAction<AndroidJavaObject> callback) : base("nl.talviren.unityfetchhelper.functions.RequestFunc")
        {
            this.callback = callback;
        }

        void call(AndroidJavaObject updatedRequest)
        {
            // With a null callback the Java call does nothing on the C# side.
            callback?.Invoke(updatedRequest);
        }
    }

    private class ErrorFunc : AndroidJavaProxy
    {
        private UnityAction<AndroidJavaObject> callback;

        public ErrorFunc(UnityAction<AndroidJavaObject> callback) : base("nl.talviren.unityfetchhelper.functions.ErrorFunc")
        {
            this.callback = callback;
        }

        void call(AndroidJavaObject error)
        {
            callback?.Invoke(error);
        }
    }

    /// <summary>
    /// Public so callers can build the listener arguments RegisterListener takes; every proxy below
    /// works the same way as RequestFunc.
    /// </summary>
    public class DownloadFunc : AndroidJavaProxy
    {
        private UnityAction<AndroidJavaObject> callback;

        public DownloadFunc( UnityAction<AndroidJavaObject> callback) : base("nl.talviren.unityfetchhelper.functions.DownloadFunc")
        {
            this.callback = callback;
        }

        void call(AndroidJavaObject download)
        {
            callback?.Invoke(download);
        }
    }

    public class DownloadListFunc : AndroidJavaProxy
    {
        private UnityAction<AndroidJavaObject> callback;

        public DownloadListFunc(UnityAction<AndroidJavaObject> callback) : base("nl.talviren.unityfetchhelper.functions.DownloadListFunc")
        {
            this.callback = callback;
        }

        void call(AndroidJavaObject downloadsList)
        {
            callback?.Invoke(downloadsList);
        }
    }

    /// <summary>
    /// Adds a second argument telling whether the queued download is waiting for network.
    /// </summary>
    public class QueuedFunc : AndroidJavaProxy
    {
        private UnityAction<AndroidJavaObject, bool> callback;

        public QueuedFunc( UnityAction<AndroidJavaObject, bool> callback) : base("nl.talviren.unityfetchhelper.functions.QueuedFunc")
        {
            this.callback = callback;
        }

        void call(AndroidJavaObject download, bool waitingForNetwork)
        {
            callback?.Invoke(download, waitingForNetwork);
        }
    }

    public class DownloadErrorFunc : AndroidJavaProxy
    {
        private UnityAction<AndroidJavaObject, AndroidJavaObject> callback;

        public DownloadErrorFunc(UnityAction<AndroidJavaObject, AndroidJavaObject> callback) : base("nl.talviren.unityfetchhelper.functions.DownloadErrorFunc")
        {
            this.callback = callback;
        }

        void call(AndroidJavaObject download, AndroidJavaObject error)
        {
            callback?.Invoke(download, error);
        }
    }

    public class DownloadBlockUpdatedFunc : AndroidJavaProxy
    {
        private UnityAction<AndroidJavaObject, AndroidJavaObject, int> callback;

        public DownloadBlockUpdatedFunc(UnityAction<AndroidJavaObject, AndroidJavaObject, int> callback) : base("nl.talviren.unityfetchhelper.functions.DownloadBlockUpdatedFunc")
        {
            this.callback = callback;
        }

        void call(AndroidJavaObject download, AndroidJavaObject downloadBlockParameter, int totalDownloadBlocks)
        {
            callback?.Invoke(download, downloadBlockParameter, totalDownloadBlocks);
        }
    }

    public class StartedFunc : AndroidJavaProxy
    {
        private UnityAction<AndroidJavaObject, AndroidJavaObject, int> callback;

        public StartedFunc(UnityAction<AndroidJavaObject, AndroidJavaObject, int> callback) : base("nl.talviren.unityfetchhelper.functions.StartedFunc")
        {
            this.callback = callback;
        }

        void call(AndroidJavaObject download, AndroidJavaObject downloadBlocksParameter, int totalDownloadBlocks)
        {
            callback?.Invoke(download, downloadBlocksParameter, totalDownloadBlocks);
        }
    }

    /// <summary>
    /// Forwards the download together with an ETA in milliseconds and a byte rate, both as long.
    /// </summary>
    public class ProgressFunc : AndroidJavaProxy
    {
        private UnityAction<AndroidJavaObject, long, long> callback;

        public ProgressFunc(UnityAction<AndroidJavaObject, long, long> callback) : base("nl.talviren.unityfetchhelper.functions.ProgressFunc")
        {
            this.callback = callback;
        }

        void call(AndroidJavaObject download, long etaInMilliseconds, long downloadedBytesPerSecond)
        {
            callback?.Invoke(download, etaInMilliseconds, downloadedBytesPerSecond);
        }
    }
    
    /// <summary>
    /// Java class handles are created once per FetchHelper; the helper class provides the static
    /// entry points used below.
    /// </summary>
    readonly AndroidJavaClass helperClass   = new AndroidJavaClass("nl.talviren.unityfetchhelper.FetchHelper");
    /// <summary>
    /// Used with valueOf to turn FetchEnqueueAction and FetchStatus integers into the matching Java
    /// enum constants.
    /// </summary>
    readonly AndroidJavaClass enqueueActionClass   = new AndroidJavaClass("com.tonyodev.fetch2.EnqueueAction");
    readonly AndroidJavaObject statusClass  = new AndroidJavaClass("com.tonyodev.fetch2.Status");
    
    /// <summary>
    /// Each read crosses JNI to ask the Java helper; the value is not cached.
    /// </summary>
    public string DownloadsDirectory { get => helperClass.CallStatic<string>("getDownloadsDirectory"); }
    
    // android
    AndroidJavaObject fetchConfiguration;
    /// <summary>
    /// Null after Close; only RegisterListener and Enqueue rebuild it through Init, and the other
    /// methods assume it is set.
    /// </summary>
    AndroidJavaObject fetchInstance;

    /// <summary>
    /// Created and started in Init, and closed and nulled together with fetchInstance in Close.
    /// </summary>
    AndroidJavaObject thread;
    
    /// <summary>
    /// Creating a FetchHelper immediately builds the Fetch instance, so it needs a running Unity
    /// Android activity.
    /// </summary>
    public FetchHelper()
    {
        Init();
    }

    /// <summary>
    /// Calling Init again replaces the instance: the old instance and its retry thread are closed
    /// first, so a helper holds at most one pair.
    /// </summary>
    public void Init()
    {
        // Make sure to close the previous fetch instance
        if (fetchInstance != null)
        {
            Close();
        }
        
        Debug.LogError("Attempting to create fetch instance");

        // get activity for the fetch instance
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        // create the fetch instance
        AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
        // The builder is made from the activity; enableLogging returns the builder whose build
        // produces the configuration kept in fetchConfiguration.
        AndroidJavaObject fetchConfigurationBuilder = new AndroidJavaObject("com.tonyodev.fetch2.FetchConfiguration$Builder", currentActivity);
        fetchConfigurationBuilder = fetchConfigurationBuilder.Call<AndroidJavaObject>("enableLogging", true);
        fetchConfiguration = fetchConfigurationBuilder.Call<AndroidJavaObject>("build");

        AndroidJavaClass fetchClass = new AndroidJavaClass("com.tonyodev.fetch2.Fetch");
        // Impl is the static Java holder that returns a Fetch instance for a given configuration.
        AndroidJavaObject fetchImplObject = fetchClass.GetStatic<AndroidJavaObject>("Impl");
        
        fetchInstance = fetchImplObject.Call<AndroidJavaObject>("getInstance", fetchConfiguration);
        
        // Start the thread for retrying failed downlaods
        thread = new AndroidJavaObject("nl.talviren.unityfetchhelper.RetryThread", fetchInstance);
        // Once started, the thread is used by EnqueueAutomaticRetry, the pause and resume retry
        // methods, CancelAll and RemoveAll.
        thread.Call("start");
    }

    /// <summary>
    /// A second call finds fetchInstance null and does nothing; the thread is closed only inside
    /// that check, so both are released together.
    /// </summary>
    public void Close()
    {
        Debug.Log("Closing the Fetch instance");
        if (fetchInstance != null)
        {
            fetchInstance.Call("close");
            fetchInstance = null;

            thread.Call("close");
            thread = null;
        }
    }

    /// <summary>
    /// All thirteen proxies go to the Java helper by position, so their order here must match its
    /// registerListener parameters.
    /// </summary>
    public void RegisterListener(
        DownloadFunc onAdded,
        QueuedFunc onQueued,
        DownloadFunc onWaitingNetwork,
        DownloadFunc onCompleted,
        DownloadErrorFunc onError,
        DownloadBlockUpdatedFunc onDownloadBlockUpdated,
        StartedFunc onStarted,
        ProgressFunc onProgress,
        DownloadFunc onPaused,
        DownloadFunc onResumed,
        DownloadFunc onCancelled,
        DownloadFunc onRemoved,
        DownloadFunc onDeleted)
    {
        // If Close was called before, the instance is rebuilt so the listeners attach to a new
        // one.
        if (fetchInstance == null)
        {
            Init();
        }
        
        helperClass.CallStatic("registerListener", 
                    fetchInstance, 
                    onAdded, 
                    onQueued,
                    onWaitingNetwork,
                    onCompleted,
                    onError,
                    onDownloadBlockUpdated,
                    onStarted,
                    onProgress,
                    onPaused,
                    onResumed,
                    onCancelled,
                    onRemoved,
                    onDeleted);
    }

    /// <summary>
    /// Uses FetchEnqueueAction.Default, which leaves the request's enqueue action as the library
    /// sets it.
    /// </summary>
    public AndroidJavaObject Enqueue(string url, string outputPath, UnityAction<AndroidJavaObject> onEnqueued, UnityAction<AndroidJavaObject> onError)
    {
        return Enqueue(FetchEnqueueAction.Default, url, outputPath, onEnqueued, onError);
    }

    /// <summary>
    /// Returns the Java Request at once; onEnqueued or onError run later, when the library invokes
    /// the RequestFunc or ErrorFunc proxy.
    /// </summary>
    public AndroidJavaObject Enqueue(FetchEnqueueAction enqueueAction, string url, string outputPath, UnityAction<AndroidJavaObject> onEnqueued, UnityAction<AndroidJavaObject> onError)
    {
        if (fetchInstance == null)
        {
            Init();
        }

        Debug.Log($"Enqueueing {url}, output {outputPath}, enqueue action {enqueueAction}");
        
        AndroidJavaObject request = new AndroidJavaObject("com.tonyodev.fetch2.Request", url, outputPath);
        // Only a non-default action is applied, converted by its integer value through
        // EnqueueAction.valueOf.
        if (enqueueAction != FetchEnqueueAction.Default)
        {
            request.Call("setEnqueueAction", enqueueActionClass.CallStatic<AndroidJavaObject>("valueOf", (int)enqueueAction));
        }
        
        // Unlike most calls in this class, the value returned by enqueue is not stored into
        // fetchInstance.
        fetchInstance.Call<AndroidJavaObject>("enqueue",
                        request,
                        new RequestFunc(onEnqueued),
                        new ErrorFunc(onError));

        return request;
    }

    /// <summary>
    /// Has no null check, so fetchInstance must be set. On success the Java download is wrapped in
    /// a FetchDownload; on error the int field value of the Java error is cast to
    /// ADownloader.Error.
    /// </summary>
    public void Remove(int id, UnityAction<ADownload> onSuccess, UnityAction<ADownloader.Error> onError)
    {        
        // The object returned by remove replaces fetchInstance, the pattern followed by the calls
        // below.
        fetchInstance = fetchInstance.Call<AndroidJavaObject>("remove",
            id,
            new DownloadFunc((download) => onSuccess?.Invoke(new FetchDownload(download))),
            new ErrorFunc(error => onError?.Invoke((ADownloader.Error)error.Get<int>("value"))));
    }

    public void RemoveAllWithStatus(FetchStatus status)
    {
        // The FetchStatus integer is mapped to the Java Status constant through valueOf before the
        // call.
        fetchInstance = fetchInstance.Call<AndroidJavaObject>("removeAllWithStatus", statusClass.CallStatic<AndroidJavaObject>("valueOf", (int)status));
    }

    public void PauseAll()
    {        
        fetchInstance = fetchInstance.Call<AndroidJavaObject>("pauseAll");
    }

    public void ResumeAll()
    {        
        fetchInstance = fetchInstance.Call<AndroidJavaObject>("resumeAll");
    }

    /// <summary>
    /// Acts on the retry thread only; thread must be set, which means Init has run and Close has
    /// not been called since.
    /// </summary>
    public void PauseAutomaticRetries()
    {
        thread.Call("pauseQueue");
    }

    public void ResumeAutomaticRetries()
    {
        thread.Call("resumeQueue");
    }

    /// <summary>
    /// The retry thread's queue is emptied first, so it cannot retry downloads the library is about
    /// to cancel.
    /// </summary>
    public void CancelAll()
    {
        thread.Call("removeAll");
        fetchInstance = fetchInstance.Call<AndroidJavaObject>("cancelAll");
    }

    /// <summary>
    /// As in CancelAll, the retry queue is emptied before the library removes every download.
    /// </summary>
    public void RemoveAll()
    {
        thread.Call("removeAll");
        fetchInstance = fetchInstance.Call<AndroidJavaObject>("removeAll");
    }

    public void Retry(int id)
    {        
        fetchInstance = fetchInstance.Call<AndroidJavaObject>("retry",
            id);
    }

    /// <summary>
    /// Hands the id to the retry thread, whereas Retry asks the library to retry at once.
    /// </summary>
    public void EnqueueAutomaticRetry(int id)
    {
        Debug.Log($"Attempting to enqueue {id} for automatic retry");
        thread.Call("enqueue", id);
    }

    /// <summary>
    /// The matching downloads reach callback through a DownloadListFunc proxy, not through a return
    /// value.
    /// </summary>
    public void GetDownloadsWithStatus(FetchStatus status, UnityAction<AndroidJavaObject> callback)
    {
        AndroidJavaObject statusObj = statusClass.CallStatic<AndroidJavaObject>("valueOf", (int)status);

        fetchInstance = fetchInstance.Call<AndroidJavaObject>("getDownloadsWithStatus", statusObj, new DownloadListFunc(callback));
    }

    public void GetDownloadsWithStatus(List<FetchStatus> statuses, UnityAction<AndroidJavaObject> callback)
    {
        // Each FetchStatus becomes its Java Status constant by integer value, keeping the list
        // order.
        AndroidJavaObject[] objs = new AndroidJavaObject[statuses.Count];
        for (int i = 0; i < statuses.Count; i++)
        {
            objs[i] = statusClass.CallStatic<AndroidJavaObject>("valueOf", (int)statuses[i]);
        }

        AndroidJavaObject arrays = new AndroidJavaClass("java.util.Arrays");
        // The array goes as the single argument asList takes, not spread into one argument a status.
        AndroidJavaObject statusesObj = arrays.CallStatic<AndroidJavaObject>("asList", (object)objs);

        fetchInstance = fetchInstance.Call<AndroidJavaObject>("getDownloadsWithStatus", statusesObj, new DownloadListFunc(callback));
    }

    /// <summary>
    /// Holds -1 while a count is pending; otherwise it holds the size last reported by the library.
    /// </summary>
    public int downloadsCount;

    /// <summary>
    /// Sets the -1 sentinel, asks for all downloads, then yields until SetDownloadsCount stores a
    /// size; an empty list gives 0 and ends the wait. A second call made while one is pending
    /// resets the shared field.
    /// </summary>
    public IEnumerator CountDownloads()
    {
        downloadsCount = -1;

        fetchInstance = fetchInstance.Call<AndroidJavaObject>("getDownloads",  new DownloadsCallback(SetDownloadsCount));

        yield return new WaitWhile(() => downloadsCount < 0);
    }

    private void SetDownloadsCount(AndroidJavaObject downloadsList)
    {
        downloadsCount = downloadsList.Call<int>("size");
    }

    /// <summary>
    /// Binds to the RequestFunc Java interface; its call forwards the received list object to
    /// SetDownloadsCount.
    /// </summary>
    private class DownloadsCallback : AndroidJavaProxy
    {
        private UnityAction<AndroidJavaObject> callback;

        public DownloadsCallback( UnityAction<AndroidJavaObject> callback) : base("nl.talviren.unityfetchhelper.functions.RequestFunc")
        {
            this.callback = callback;
        }

        void call(AndroidJavaObject downloadsList)
        {
            callback?.Invoke(downloadsList);
        }
    }
}
