using System;
using UnityEngine;
using nl.ElraNo;

public class FetchDownload : ADownload
{
    public override int Id { get => androidObject.Get<int>("id"); }
    public override string Url { get => androidObject.Get<string>("url"); }
    public override string File { get => androidObject.Get<string>("file"); }
    public override long Downloaded { get => androidObject.Get<long>("downloaded"); }
    public override long Total { get => androidObject.Get<long>("total"); }
    /// <summary>
    /// Maps by Java enum name, so every Java status name must exist in Status or Enum.Parse throws.
    /// </summary>
    public override Status Status { get => (Status)Enum.Parse(typeof(Status), androidObject.Get<AndroidJavaObject>("status").Call<string>("name")); }
    /// <summary>
    /// Each property reads the Java object live, so values reflect its current state.
    /// </summary>
    public override int Progress { get => Mathf.RoundToInt( androidObject.Get<long>("progress")); }

    protected AndroidJavaObject androidObject;

    public FetchDownload(AndroidJavaObject androidObject)
    {
        this.androidObject = androidObject;
    }
}
