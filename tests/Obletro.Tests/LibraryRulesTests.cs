using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obletro.Library;
using static Obletro.Library.PlayerPrefsPreloadSelector;
using Obletro.Tests.Support;
using TalviRen.Caching;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Obletro.Tests
{
    /// <summary>What preloading rests on: the stored selection, the cache manager, the downloaders.</summary>
    [Collection("Engine")]
    public class LibraryRulesTests : IDisposable
    {
        /// <summary>
        /// Without a scene, each test builds only the objects it needs.
        /// </summary>
        readonly App app = new App(loadScene: false);
        static string Png => ContentServer.Url + "media/thumbnail.png";
        static string Missing => ContentServer.Url + "media/videos/missing.mp4";
        string Cache => Path.Combine(Application.persistentDataPath, "file_cache");

        public void Dispose() => app.Dispose();

        [Fact]
        public void PreloadSelectionUnitesWithoutDuplicatesKeepsTheForcedListApartAndSurvivesBadJson()
        {
            AddForcedPreloadedMedia(new long[] { 2, 5 });
            AddPreloadedMedia(new long[] { 1, 2, 1 });
            AddPreloadedMedia(2);
            AddPreloadedLessons(new long[] { 3, 3, 4 });

            // Chosen and forced lists are united without duplicates: chosen 1, 2 and forced 2, 5
            // give 1, 2, 5.
            Assert.Equal(new long[] { 1, 2, 5 }, GetPreloadedMedia());
            // The repeated 1 and the second add of 2 were each stored once, and false leaves the
            // forced 5 out.
            Assert.Equal(new long[] { 1, 2 }, GetPreloadedMedia(false));
            Assert.Equal(new long[] { 3, 4 }, GetPreloadedLessons());
            RemoveForcedPreloadedMedia(new long[] { 2, 5 });
            // The chosen 2 stays after the forced ids go, since the two lists are kept apart.
            Assert.Equal(new long[] { 1, 2 }, GetPreloadedMedia());

            // Unreadable JSON gives an empty list, or only the forced one.
            PlayerPrefs.SetString("preloaded_media", "{not json");
            PlayerPrefs.SetString("forced_preloaded_media", "[7]");
            PlayerPrefs.SetString("preloaded_lessons", "lesson");

            Assert.Equal(new long[] { 7 }, GetPreloadedMedia());
            Assert.Empty(GetPreloadedLessons());
            // One error is logged for each of the two unreadable values.
            Assert.Equal(2, app.Errors.Count);
        }

        [Fact]
        public void SyncDeletesOutOfDateFilesAndClearsSpaceOldestFirstButNeverAWantedFile()
        {
            ContentServer.Start();
            var cache = CacheManager();
            // The change values 0 to 3 give these files their order of age.
            var wanted = Cached("wanted", 0);
            var oldest = Cached("oldest", 1);
            var stale = Cached("stale", 2);
            var newer = Cached("newer", 3);
            // A meta whose file was removed from disk, the first to clear.
            File.Delete(Cached("gone", 0));
            var results = new List<bool>();

            // 10 GB less 200 bytes to fetch with 300 bytes kept after the stale file goes: 100 bytes must be cleared.
            cache.SynchronizeCache(new[] { Cachable("wanted", 0, 0), Cachable("stale", 5, 0), Cachable("big", 0, (10L << 30) - 200) }.Select(f => new SimpleCachable(f)),
                results.Add);
            Assert.True(app.RunUntil(() => results.Count > 0, 30));
            // Runs 0.3 more so deletions after the result have finished before the files are
            // checked.
            app.RunUntil(() => false, 0.3f);

            // false means no download failed.
            Assert.Equal(new[] { false }, results);
            // wanted is in the new list and kept. stale was out of date, changed 5 against its
            // cached 2, and deleted. oldest was cleared for space, and newer, at 3, was not
            // needed.
            Assert.Equal((true, false, false, true), (File.Exists(wanted), File.Exists(oldest), File.Exists(stale), File.Exists(newer)));
            // The stale entry was fetched again, so it is no longer the 100-byte file.
            Assert.True(cache.TryGetCachedFilePath("stale", out var fresh) && File.ReadAllBytes(fresh).Length != 100);
            Assert.True(cache.TryGetCachedFilePath("big", out _));
            Assert.False(cache.TryGetCachedFilePath("oldest", out _));
            // The meta whose file was already missing is gone as well.
            Assert.False(cache.TryGetCachedFilePath("gone", out _));
        }

        [Fact]
        public void SyncFetchesAFileListedTwiceOnceAndCancelCountsOnlyItsOwnDownloads()
        {
            ContentServer.Start();
            var cache = CacheManager();
            var results = new List<bool>();
            var progress = new List<float>();
            cache.OnDownloadProgressChanged += progress.Add;

            // A video chosen and also forced by a preloaded lesson comes twice.
            cache.SynchronizeCache(new[] { Cachable("both", 0, 0), Cachable("both", 0, 0) }.Select(f => new SimpleCachable(f)), results.Add);
            Assert.True(app.RunUntil(() => results.Count > 0, 30));
            // The repeated entry leaves one cached file.
            Assert.True(cache.TryGetCachedFilePath("both", out _));

            // The finished download stays in the downloader's table; cancelling raises cancelled and removed for all three.
            cache.SynchronizeCache(new[] { Cachable("a", 0, 0), Cachable("b", 0, 0) }.Select(f => new SimpleCachable(f)), results.Add);
            // Cancelled right after starting, before a and b finish.
            cache.CancelCurrentSync();
            app.RunUntil(() => false, 0.3f);

            // The first sync ended with no error; the cancelled one reports the error flag.
            Assert.Equal(new[] { false, true }, results);
            // The 0.5 step is a half, not a third, so the leftover finished entry for both is not
            // counted among the second sync's files.
            Assert.Equal(new[] { 1f, 0f, 1f, 0.5f, 0f }, progress);
        }

        [Fact]
        public void SyncCompletesOnceWithTheErrorFlagWhenADownloadFails()
        {
            ContentServer.Start();
            var cache = CacheManager();
            var results = new List<bool>();

            // bad points at a path the server does not serve.
            cache.SynchronizeCache(new[] { new SimpleCachable(Cachable("good", 0, 0)), new SimpleCachable(new CachableFile("bad", Missing, ".mp4", 0, 0)) }, results.Add);
            Assert.True(app.RunUntil(() => results.Count > 0, 30));
            // The extra run shows the failing sync does not report a second time.
            app.RunUntil(() => false, 0.3f);
            // An empty sync reports straight away; the expected list shows it as the only result
            // after the failing sync's one.
            cache.SynchronizeCache(new SimpleCachable[0], results.Add);

            Assert.Equal(new[] { true, false }, results);
            Assert.True(cache.TryGetCachedFilePath("good", out _));
            Assert.False(cache.TryGetCachedFilePath("bad", out _));
        }

        [Fact]
        public void TryEnqueueSkipsEmptyOrUpToDateInputResumesANewPartAndResetsOtherwise()
        {
            var downloader = new GameObject("Recorder").AddComponent<RecordingDownloader>();
            var path = Path.Combine(app.DataPath, "file.mp4");
            var remote = DateTime.UtcNow.AddHours(-1);
            AUpdatingDownloader.EnqueueSkipReason reason;

            // A whitespace url counts as empty.
            Assert.False(downloader.TryEnqueue("t", " ", path, null, remote, out reason));
            Assert.Equal(AUpdatingDownloader.EnqueueSkipReason.UrlOrOutputEmpty, reason);
            File.WriteAllText(path, "done");
            // The file was written now, later than the remote change an hour ago, so it is up to
            // date and nothing is enqueued.
            Assert.False(downloader.TryEnqueue("t", Png, path, null, remote, out reason));
            Assert.Equal((AUpdatingDownloader.EnqueueSkipReason.UpToDate, 0), (reason, downloader.Calls.Count));

            // With a newer remote change, the existing file is deleted and the download goes into
            // path.tmp as a fresh start.
            Assert.True(downloader.TryEnqueue("t", Png, path, null, DateTime.UtcNow.AddHours(1), out reason));
            Assert.False(File.Exists(path));
            File.WriteAllText(path + ".tmp", "part");
            // A .tmp newer than the remote change is continued (UpdateAccordingly).
            Assert.True(downloader.TryEnqueue("t", Png, path, null, remote, out _));
            File.SetLastWriteTimeUtc(path + ".tmp", remote.AddHours(-1));
            // A .tmp older than the remote change is started over (ReplaceExisting).
            Assert.True(downloader.TryEnqueue("t", Png, path, null, remote, out _));
            Assert.Equal(new[] { (FetchEnqueueAction.ReplaceExisting, path + ".tmp"), (FetchEnqueueAction.UpdateAccordingly, path + ".tmp"),
                (FetchEnqueueAction.ReplaceExisting, path + ".tmp") }, downloader.Calls);
        }

        [Fact]
        public void UnityDownloaderLandsAFileWithoutTmpAndReportsAnHttpError()
        {
            ContentServer.Start();
            var downloader = Downloader().Downloader;
            var done = new List<string>();
            downloader.OnCompletedEvent.AddListener(d => done.Add(d.Title));
            downloader.OnErrorEvent.AddListener((d, e) => done.Add(d.Title + " " + e));
            var path = Path.Combine(app.DataPath, "sub", "thumb.png");
            var missing = Path.Combine(app.DataPath, "missing.mp4");

            downloader.TryEnqueue("thumb", Png, path, new Dictionary<string, string>(), DateTime.UtcNow, out _);
            downloader.TryEnqueue("missing", Missing, missing, new Dictionary<string, string>(), DateTime.UtcNow, out _);
            Assert.True(app.RunUntil(() => done.Count == 2, 30));

            // A missing remote file reports its error as Unknown.
            Assert.Equal(new[] { "thumb", "missing Unknown" }, done);
            // The png lands at its path in the new sub folder, and no .tmp is left.
            Assert.Equal((true, false), (File.Exists(path), File.Exists(path + ".tmp")));
            Assert.False(File.Exists(missing) || File.Exists(missing + ".tmp"));

            // The failed download stays Failed, so removing by that status finds it.
            downloader.OnRemovedEvent.AddListener(d => done.Add("removed " + d.Title));
            downloader.RemoveAllWithStatus(FetchStatus.Failed);
            Assert.Equal("removed missing", done.Last());

            // A running download that is removed reports no error or completion after its abort.
            downloader.TryEnqueue("late", Png, Path.Combine(app.DataPath, "late.png"), new Dictionary<string, string>(), DateTime.UtcNow, out _);
            // Waits until late is actually downloading, so the removal below aborts a running
            // request.
            Assert.True(app.RunUntil(() => downloader.downloads.Values.Any(d => d.Title == "late" && d.Status == nl.ElraNo.Status.Downloading), 30));
            downloader.RemoveAll();
            app.RunUntil(() => false, 0.5f);
            // Skip(3) drops thumb, missing Unknown and removed missing; RemoveAll then reports
            // only removed thumb and removed late, with nothing from late's abort.
            Assert.Equal(new[] { "removed thumb", "removed late" }, done.Skip(3));
        }

        [Fact]
        public void ACollectedRequestThatWasNeverSentLeavesTheFileAtItsPathAlone()
        {
            var path = Path.Combine(app.DataPath, "shared.mp4.tmp");
            File.WriteAllText(path, "part of the running download");
            // NoInlining keeps the request inside Drop, so this method holds no reference to it
            // when GC.Collect runs.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            static void Drop(string p) => new FileStreamDownloadWebRequest(Png, p, new Dictionary<string, string>());

            Drop(path);
            GC.Collect();
            // Waiting for finalizers makes sure any finalizer of the dropped request has run
            // before the file is read.
            GC.WaitForPendingFinalizers();

            Assert.Equal("part of the running download", File.ReadAllText(path));
        }

        static DownloaderManager Downloader()
        {
            var go = new GameObject("Downloader");
            // AddComponent on an inactive GameObject does not run Awake or OnEnable. The private
            // unityDownloader field is set by reflection first, and activating afterwards runs
            // them with the field filled.
            go.SetActive(false);
            var manager = go.AddComponent<DownloaderManager>();
            typeof(DownloaderManager).GetField("unityDownloader", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(manager, go.AddComponent<UnityDownloader>());
            go.SetActive(true);
            return manager;
        }

        static CacheManager CacheManager()
        {
            var cache = new GameObject("Cache").AddComponent<CacheManager>();
            cache.SetDownloadManager(Downloader());
            return cache;
        }

        /// <summary>
        /// Every cachable points at the same server thumbnail; id, size and change value are what
        /// set them apart.
        /// </summary>
        static CachableFile Cachable(string id, long changed, long size) => new CachableFile(id, Png, ".png", size, changed);

        /// <summary>A 100-byte file already in the cache, with its meta.</summary>
        string Cached(string id, long changed)
        {
            // Writes 100 bytes under file_cache as id.old and records a meta with the given change
            // value and size 100.
            var path = Path.Combine(Directory.CreateDirectory(Cache).FullName, id + ".old");
            File.WriteAllBytes(path, new byte[100]);
            new PlayerPrefsCacheMetaManager().AddMeta(Cachable(id, changed, 100), path);
            return path;
        }

        /// <summary>
        /// Records each enqueue's action and output path instead of downloading; the other
        /// overrides do nothing.
        /// </summary>
        class RecordingDownloader : AUpdatingDownloader
        {
            public readonly List<(FetchEnqueueAction, string)> Calls = new List<(FetchEnqueueAction, string)>();

            public override void Enqueue(FetchEnqueueAction action, Dictionary<string, string> headers, string title, string url, string outputPath,
                UnityAction<AndroidJavaObject> onEnqueued, UnityAction<AndroidJavaObject> onError) => Calls.Add((action, outputPath));

            public override void RemoveAllWithStatus(FetchStatus status) { }
            public override void PauseAll() { }
            public override void ResumeAll() { }
            public override void RemoveAll() { }
        }
    }
}
