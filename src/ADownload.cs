/*
 * Abstract base for one download's id, URL, target file, byte counts, status and percentage, with
 * a title the caller can set.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Status = nl.ElraNo.Status;

public abstract class ADownload
{
    public abstract int Id { get; }
    public abstract string Url { get; }
    public abstract string File { get; }
    public abstract long Downloaded { get; }
    public abstract long Total { get; }
    public abstract Status Status { get; }
    public abstract int Progress { get; }
    
    private string title;
    public string Title
    {
        get
        {
            // An empty or whitespace title falls back to the file name of File, so a File of
            // "/cache/maps/a.zip" gives "a.zip".
            if (string.IsNullOrWhiteSpace(title))
            {
                return System.IO.Path.GetFileName(File);
            }
            else
            {
                return title;
            }
        }
        set { title = value; }
    }
}
