/*
 * A download request whose body is written to the output path by a FileStreamDownloadHandler,
 * using a 64 KiB buffer allocated once.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

public class FileStreamDownloadWebRequest : DownloadWebRequest
{
    const int DEFAULT_BUFFER_SIZE = 65536;
    private byte[] buffer; 

    public FileStreamDownloadWebRequest(string url, string outputPath, Dictionary<string, string> headers) : base(url, outputPath, headers)
    {
        buffer = new byte[DEFAULT_BUFFER_SIZE];
    }

    public override void Abort()
    {
        // The request is aborted first; then the handler closes and deletes the partial file.
        base.Abort();
        (Request.downloadHandler as FileStreamDownloadHandler).Abort();
    }

    protected override UnityWebRequest CreateRequestObject()
    {
        var result = base.CreateRequestObject();
        result.downloadHandler = new FileStreamDownloadHandler(File, buffer);
        return result;
    }
}
