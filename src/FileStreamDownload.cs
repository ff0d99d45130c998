/*
 * Runs one download through a FileStreamDownloadWebRequest and tracks its status locally. Start
 * sends the request and hooks the request's completion. OnComplete then sets Completed or Failed
 * and calls the matching action passed to the constructor, unless Cancel has already marked the
 * download Cancelled.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Status = nl.ElraNo.Status;

public class FileStreamDownload : ADownload
{
    /// <summary>
    /// Shared by all instances; ids start at 0 and rise by one with each construction.
    /// </summary>
    private static int nextId = 0;
    
    private int id;
    public override int Id => id;

    public override string Url => request.Url;
    public override string File => request.File;
    /// <summary>
    /// The Request getter builds the request on its first read, so this check creates it if needed;
    /// the value is 0 before any bytes arrive.
    /// </summary>
    public override long Downloaded => request.Request != null ? (long)request.Request.downloadedBytes : 0;

    /// <summary>
    /// The Content-Length the handler received, or 0 until that header arrives or when it is
    /// absent.
    /// </summary>
    public override long Total => 
        request.Request != null && request.Request.downloadHandler != null
        ? (request.Request.downloadHandler as FileStreamDownloadHandler).ExpectedBytesCount
        : 0;

    Status status; 
    public override Status Status =>
        status;

    /// <summary>
    /// downloadProgress runs from 0 to 1, so a value of 0.456 becomes 46.
    /// </summary>
    public override int Progress =>
        request.Request != null
        ? Mathf.RoundToInt(request.Request.downloadProgress * 100)
        : 0;


    FileStreamDownloadWebRequest request;
    private UnityAction<FileStreamDownload> completeAction;
    private UnityAction<FileStreamDownload, ADownloader.Error> errorAction;

    public FileStreamDownload(string title, FileStreamDownloadWebRequest request, 
        UnityAction<FileStreamDownload> completeAction, 
        UnityAction<FileStreamDownload, ADownloader.Error> errorAction)
    {
        id = nextId++;
        Title = title;

        this.request = request;
        this.completeAction = completeAction;
        this.errorAction = errorAction;
    }

    public void Start()
    {
        status = Status.Downloading;
        // OnComplete is subscribed to the operation that the send returns; the wrapper sends its
        // one lazily built request.
        request.Start().completed += OnComplete;
    }

    public void Cancel()
    {
        // Set before aborting, since aborting raises the completion callback, which then leaves a
        // cancelled download alone. A failed download stays Failed.
        if (status != Status.Failed)
            status = Status.Cancelled;
        request.Abort();
    }

    public void OnAdded()
    {
        status = Status.Added;
    }

    public void OnEnqueued()
    {
        status = Status.Queued;
    }

    void OnComplete(AsyncOperation asyncOp)
    {
        // A cancelled download triggers neither action, and an error always reports Unknown.
        if (status == Status.Cancelled)
            return;
        if (request.HasError)
        {
            status = Status.Failed;
            Debug.Log($"Download {Id} failed, error: {request.Request.error}\n" +
                      $"Url: {request.Url}");
            errorAction?.Invoke(this, ADownloader.Error.Unknown);
        }
        else
        {
            status = Status.Completed;
            completeAction?.Invoke(this);
        }
    }
}
