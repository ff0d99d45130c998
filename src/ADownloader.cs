/*
 * Defines the common surface every downloader component exposes: a set of error codes, a group of
 * UnityEvents raised as downloads change state, a table of known downloads keyed by id, and
 * enqueue and bulk-control operations. Subclasses implement the one full Enqueue and the bulk
 * operations. The shorter Enqueue overloads only fill in defaults and forward to it. Subclasses
 * fill downloads and raise the events as they learn of state changes, and listeners subscribe to
 * those events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class ADownloader : MonoBehaviour
{
    /// <summary>
    /// FetchDownloader casts an incoming native int straight to this enum, so members match the
    /// other side by number and existing values must not be renumbered. A code with no member here
    /// still casts, to an unnamed value.
    /// </summary>
    public enum Error
    {
        Unknown = 			-1,
		None = 				0,
		FileNotCreated = 	1,
		ConnectionTimedOut =2,
		UnknownHost =       3,
		HttpNotFound =      4,
		WritePermissionDenied = 5,
		NoStorageSpace =    6,
		NoNetworkConnection = 7,
		EmptyResponseFromServer = 8,
		RequestAlreadyExists = 9,
		DownloadNotFound =  10,
		InternalDatabaseError = 11,
		RequestWithIdAlreadyExists = 13,
		RequestWithFilePathAlreadyExists = 14,
		RequestNotSuccessful = 15,
		UnkownIOError =     16,
		FileNotFound =      17,
		FetchFileServerUrlInvalid = 19,
		InvalidContentHash = 20,
		FailedToUpdateRequest = 21,
		FailedToAddCompletedDownload = 22,
		FetchFileServerInvalidResponse = 23,
		RequestDoesNotExist = 24,
		EnqueueNotSuccessful = 25,
		CompletedNotAddedSuccessfully = 26,
		EnqueuedRequestsAreNotDistinct = 27,
		FailedToRenameIncompleteDownloadFile = 28,
		FailedToRenameFile = 29,
		FileAllocationFailed = 30,
    }

    /// <summary>
    /// These empty subclasses give each generic UnityEvent signature a concrete type.
    /// </summary>
    public class DownloadEvent : UnityEvent<ADownload>
    {

    }

    public class QueuedEvent : UnityEvent<ADownload, bool>
    {

    }

    public class ErrorEvent : UnityEvent<ADownload, Error>
    {

    }

    /// <summary>
    /// After the download come two longs, which FetchDownloader fills with the ETA in milliseconds
    /// and the bytes per second, in that order.
    /// </summary>
    public class ProgressEvent : UnityEvent<ADownload, long, long>
    {

    }

    /// <summary>
    /// Each event is created once here and has a private setter, so callers can add and remove
    /// listeners but can never swap the event object itself.
    /// </summary>
    public DownloadEvent OnAddedEvent {get; private set;} = new DownloadEvent();
    public QueuedEvent OnQueuedEvent {get; private set;} = new QueuedEvent();
    public DownloadEvent OnWaitingForNetworkEvent {get; private set;} = new DownloadEvent();
    public DownloadEvent OnCompletedEvent {get; private set;} = new DownloadEvent();
    public ErrorEvent OnErrorEvent {get; private set;} = new ErrorEvent();
    public DownloadEvent OnStartedEvent_incomplete {get; private set;} = new DownloadEvent();
    public ProgressEvent OnProgressEvent {get; private set;} = new ProgressEvent();
    public DownloadEvent OnPausedEvent {get; private set;} = new DownloadEvent();
    public DownloadEvent OnResumedEvent {get; private set;} = new DownloadEvent();
    public DownloadEvent OnCancelledEvent {get; private set;} = new DownloadEvent();
    public DownloadEvent OnRemovedEvent {get; private set;} = new DownloadEvent();
    public DownloadEvent OnDeletedEvent {get; private set;} = new DownloadEvent();

    /// <summary>
    /// Keyed by download id. Only subclasses write to it.
    /// </summary>
    public Dictionary<int, ADownload> downloads {get; private set;} = new Dictionary<int, ADownload>();

    public abstract void Enqueue(FetchEnqueueAction enqueueAction, Dictionary<string, string> headers, string title, string url, string outputPath, UnityAction<AndroidJavaObject> onEnqueued, UnityAction<AndroidJavaObject> onError);

    public virtual void Enqueue(string url, string outputPath, UnityAction<AndroidJavaObject> onEnqueued, UnityAction<AndroidJavaObject> onError)
    {
        Enqueue(FetchEnqueueAction.Default, null, string.Empty, url, outputPath, onEnqueued, onError);
    }

    public virtual void Enqueue(FetchEnqueueAction enqueueAction, string url, string outputPath,UnityAction<AndroidJavaObject> onEnqueued, UnityAction<AndroidJavaObject> onError)
    {
        Enqueue(enqueueAction, null, string.Empty, url, outputPath, onEnqueued, onError);
    }

    public virtual void Enqueue(string title, string url, string outputPath, UnityAction<AndroidJavaObject> onEnqueued, UnityAction<AndroidJavaObject> onError)
    {
        Enqueue(FetchEnqueueAction.Default, null, title, url, outputPath, onEnqueued, onError);
    }

    public abstract void RemoveAllWithStatus(FetchStatus status);
    public abstract void PauseAll();
    public abstract void ResumeAll();
    public abstract void RemoveAll();
}
