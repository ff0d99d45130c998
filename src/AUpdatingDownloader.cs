/*
 * Adds freshness checks on top of ADownloader. TryEnqueue compares a local file's write time with
 * a remote timestamp and skips the download when the local copy is newer. Otherwise it enqueues
 * the download into the same path plus .tmp. When a download completes, OnComplete moves that .tmp
 * file onto the final path, so a partly written file never sits at the target name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public abstract class AUpdatingDownloader : ADownloader
{
    public enum EnqueueSkipReason
    {
        None,
        UrlOrOutputEmpty,
        UpToDate,
    }

    /// <summary>
    /// Subclasses that override Awake must call base.Awake, or completed .tmp files are never
    /// renamed.
    /// </summary>
    protected virtual void Awake()
    {
        OnCompletedEvent.AddListener(OnComplete);
    }

    public bool TryEnqueue(string title, string url, string outputPath, Dictionary<string, string> headers, DateTime? lastUpdatedTimeUTC, out EnqueueSkipReason skipReason)
    {
        Debug.Log($"Attempting to enqueue {title}\nUrl: {url}\nOutput: {outputPath}");
        if (string.IsNullOrWhiteSpace(url) || string.IsNullOrWhiteSpace(outputPath))
        {
            skipReason = EnqueueSkipReason.UrlOrOutputEmpty;
            return false;
        }

        bool shouldResetDownload = false;

        // The local copy counts as current only when its write time is strictly later than the
        // remote time. With no remote time it is always deleted and the download restarts.
        // Example: local 10:00 and remote 09:00 skips; local 09:00 and remote 09:00 deletes and
        // downloads again.
        if (File.Exists(outputPath))
        {
            // File exists, check time
            if (lastUpdatedTimeUTC.HasValue && File.GetLastWriteTimeUtc(outputPath) > lastUpdatedTimeUTC.Value)
            {
                // Up to date
                Debug.Log($"File exists and is up to date. {title}\nUrl: {url}\nOutput: {outputPath}\n" +
                    $"Remote time: {lastUpdatedTimeUTC.Value}");
                skipReason = EnqueueSkipReason.UpToDate;
                return false;
            }
            else
            {
                // Outdated
                // Delete existing file and download again
                Debug.Log($"File exists but is outdated. {title}\nUrl: {url}\nOutput: {outputPath}\n" +
                    $"Remote time: {lastUpdatedTimeUTC}");
                File.Delete(outputPath);
                shouldResetDownload = true;
            }
        }

        outputPath += ".tmp";
        // A leftover .tmp is resumed only when a remote time is given and the partial file is not
        // older than it. Anything else forces ReplaceExisting.
        if (File.Exists(outputPath) && lastUpdatedTimeUTC.HasValue && !(File.GetLastWriteTimeUtc(outputPath) < lastUpdatedTimeUTC.Value))
        {
            // Resume download
            Debug.Log($"File exists and is up to date, resuming. {title}\nUrl: {url}\nOutput: {outputPath}\n" +
                $"Remote time: {lastUpdatedTimeUTC.Value}");
        }
        else
        {
            // Possibly resuming the wrong file
            // Reset that just in case
            shouldResetDownload = true;

            Debug.Log($"Download possibly in progress, but outdated. {title}\nUrl: {url}\nOutput: {outputPath}\n" +
                $"Remote time: {lastUpdatedTimeUTC}");
        }

        Enqueue(shouldResetDownload ? FetchEnqueueAction.ReplaceExisting : FetchEnqueueAction.UpdateAccordingly, headers, title, url, outputPath, null, null);
        skipReason = EnqueueSkipReason.None;
        return true;
    }

    private void OnComplete(ADownload download)
    {
        string path = download.File;
        if (Path.GetExtension(download.File) != ".tmp")
            return;
        
        if (!File.Exists(path))
        {
            OnErrorEvent?.Invoke(download, Error.FileNotFound);
            return;
        }

        // Strips exactly the trailing .tmp, so a.bin.tmp becomes a.bin. Any existing file at that
        // name is deleted first so File.Move does not fail on it.
        string newPath = path.Remove(path.Length - ".tmp".Length, ".tmp".Length);
        if (File.Exists(newPath))
            File.Delete(newPath);
        File.Move(path, newPath);
    }
}
