/*
 * Wraps a GET request for a URL, keeping the output path and extra headers for subclasses that
 * decide how the body is stored.
 */
using System.Collections.Generic;
using UnityEngine.Networking;
using PelviBex.Downloader.Default;

public class DownloadWebRequest : AWebRequestWrapper
{
    public string File { get; private set; }
    protected Dictionary<string, string> Headers { get; private set; }

    public DownloadWebRequest(string url, string outputPath, Dictionary<string, string> headers) : base(url)
    {
        File = outputPath;
        Headers = headers;
    }

    protected override UnityWebRequest CreateRequestObject()
    {
        var result = UnityWebRequest.Get(Url);
        // Headers must not be null, since the loop enumerates it; each pair becomes one request
        // header.
        foreach (var header in Headers)
        {
            result.SetRequestHeader(header.Key, header.Value);
        }
        return result;
    }
}
