/*
 * Wraps a Java download object as an ADownload. Each property calls the Java getter on every
 * access, so the values are live rather than a snapshot taken at construction.
 */
using nl.ElraNo;
using UnityEngine;

public class FetchDownload : ADownload
{
    private AndroidJavaObject fetchDownload;

    public override int Id => fetchDownload.Call<int>("getId");

    public override string Url => fetchDownload.Call<string>("getUrl");

    public override long Downloaded => fetchDownload.Call<long>("getDownloaded");

    public override long Total => fetchDownload.Call<long>("getTotal");

    /// <summary>
    /// The int field value of the Java status object is cast by number to Status.
    /// </summary>
    public override Status Status => (Status)fetchDownload.Call<AndroidJavaObject>("getStatus").Get<int>("value");

    public override int Progress => fetchDownload.Call<int>("getProgress");

    public override string File => fetchDownload.Call<string>("getFile");

    public FetchDownload(AndroidJavaObject fetchDownload)
    {
        this.fetchDownload = fetchDownload;
    }
}
