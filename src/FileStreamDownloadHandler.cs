/*
 * A DownloadHandlerScript that streams received bytes straight to a file instead of keeping them
 * in memory. Unity calls ReceiveContentLength, then ReceiveData once per chunk, then
 * CompleteContent at the end. The handler counts bytes for GetProgress, and on an abort or a write
 * failure it closes and deletes the partial file.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class FileStreamDownloadHandler : DownloadHandlerScript
{
    private FileStream _fileStream;

    /// <summary>
    /// Opened on first use, creating any missing folders; FileMode.Create truncates an existing
    /// file at that path.
    /// </summary>
    private FileStream FileStream
    {
        get
        {
            if (_fileStream == null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                _fileStream = new FileStream(FilePath, FileMode.Create, FileAccess.Write);
            }

            return _fileStream;
        }
    }

    public string FilePath { get; private set; }
    public bool Aborted { get; private set; }
    
    public int ExpectedBytesCount { get; private set; }
    public int ReceivedBytesCount { get; private set; }
    
    public FileStreamDownloadHandler(string filePath, byte[] preallocatedBuffer) : base(preallocatedBuffer)
    {
        FilePath = filePath;
    }

    protected override void ReceiveContentLength(int contentLength)
    {
        ExpectedBytesCount = contentLength;
    }

    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        // Returning false tells Unity to stop the download; an empty chunk is treated as a failure
        // as well.
        if (Aborted || dataLength <= 0)
        {
            Abort();
            return false;
        }

        try
        {
            ReceivedBytesCount += dataLength;
            FileStream.Write(data, 0, dataLength);
            return true;
        }
        catch
        {
            Debug.LogError("Failed to write data, aborting download!");
            Abort();
            return false;
        }
    }

    protected override void CompleteContent()
    {
        FileStream.Close();

        try
        {
            // Reading FileStream above opens the file even if no chunk arrived, so an empty
            // download would leave an empty file, which this deletes.
            if (ReceivedBytesCount == 0)
            {
                Debug.LogWarning("Download complete - No data received! Deleting file [" + FilePath + "]");
                File.Delete(FilePath);
            }
        }
        catch
        {
            Debug.LogWarning("Could not remove temp file at [" + FilePath + "]");
            throw;
        }
    }

    protected override float GetProgress()
    {
        // With a Content-Length of 65536 and 16384 bytes received this returns 0.25; an unknown
        // length returns 0.
        if (ExpectedBytesCount > 0)
        {
            return (float) ReceivedBytesCount / (float) ExpectedBytesCount;
        }
        
        return 0;
    }

    public void Abort()
    {
        // Repeated calls return here, so both the request wrapper and ReceiveData can call Abort.
        if (Aborted)
        {
            return;
        }
        
        Debug.Log("Aborting download");
        Aborted = true;
        
        FileStream.Close();

        try
        {
            // A failed delete is logged and the exception is rethrown to the caller.
            File.Delete(FilePath);
        }
        catch
        {
            Debug.LogWarning("Could not remove temp file at [" + FilePath + "]");
            throw;
        }
    }
}
