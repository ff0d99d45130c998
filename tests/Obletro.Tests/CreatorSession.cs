/*
 * Sets up a logged-in editor for the creator tests. The content server is started and an App made
 * before the constructor runs; the constructor then logs in, waits for the library to load,
 * uploads two generated MP4s under titles unique to the session, marks them preloaded and waits
 * until the cache has both files. The instance helpers resolve services from the scene container,
 * run host commands one frame apart and wait by running the app until a condition holds, failing
 * with the logged errors. The static helpers read fields by reflection and write temp files, PNGs
 * and minimal MP4s.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Obletro.Api;
using Obletro.Creator;
using Obletro.Library;
using Obletro.Tests.Support;
using TalviRen.Caching;
using UnityEngine;
using Xunit;

namespace Obletro.Tests;

// Logged in; a 30 s harbour and a 20 s forest (_eac_tb) video uploaded and preloaded. Test media.
sealed class CreatorSession : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so the server is up and the App exists
    /// before Login; Start is static because an initializer cannot call instance members.
    /// </summary>
    public readonly App App = Start();
    public readonly long Harbour, Forest;

    public CreatorSession()
    {
        App.Login();
        var cache = Get<CacheManager>();
        // The loading popup must be gone and the cache idle before uploading.
        Wait(() => UnityEngine.Object.FindObjectOfType<UI.Popup.FullScreenLoadingPopup>() == null && !cache.CacheInProgress, "library load");
        // Six hex characters of a new Guid make both titles unique, so Upload's lookup by title
        // finds this session's video and no earlier one.
        var name = Guid.NewGuid().ToString("N")[..6];
        (Forest, Harbour) = (Upload("Bos" + name + "_eac_tb", 20), Upload("Haven" + name, 30));
        Get<LibraryController>().SynchronizeCache();
        Wait(() => !cache.CacheInProgress && Get<LibraryController>().TryGetVideoFile(Harbour, out _) && Get<LibraryController>().TryGetVideoFile(Forest, out _), "preload");
    }

    static App Start()
    {
        ContentServer.Start();
        return new App();
    }

    long Upload(string title, int seconds)
    {
        var api = Get<ApiService>();
        Await(api.UploadVideoAsync(new FileInfo(Mp4(seconds)), title, Data.Api.Model.VideoFile.VisibilityChoicesEnum.Private, _ => { }));
        // Takes the id of the first listed video with exactly this title; First throws if the list
        // from GetAllVideoFiles(1) does not hold it.
        var id = Await(api.GetAllVideoFiles(1)).Results.First(v => v.Title == title).Id;
        PlayerPrefsPreloadSelector.AddPreloadedMedia(id);
        return id;
    }

    /// <summary>
    /// Resolves again from the scene's container on each call.
    /// </summary>
    public T Get<T>() => App.Scene.Context.Container.Resolve<T>();
    public EditLessonService Service => Get<EditLessonService>();
    public Lessons.Lesson Lesson => Service.EditingLesson;
    public string Show(string type) => App.Do("show " + type);
    /// <summary>
    /// A timeout fails the test with what the wait was for and every error the app logged.
    /// </summary>
    public void Wait(Func<bool> condition, string what) => Assert.True(App.RunUntil(condition, 30), what + " did not happen. " + string.Join("\n", App.Errors));
    public T Await<T>(Task<T> task)
    {
        // Polls through Wait, which runs the app, instead of blocking on the task.
        Await((Task)task);
        return task.Result;
    }

    public void Await(Task task)
    {
        Wait(() => task.IsCompleted, "request");
        // GetResult rethrows a faulted task's own exception rather than wrapping it in an
        // AggregateException.
        task.GetAwaiter().GetResult();
    }

    // Host commands, a frame after each as the host runs them; returns what they printed.
    public string Do(params string[] commands)
    {
        var output = "";
        foreach (var command in commands)
        {
            output += App.Do(command);
            // One frame is stepped after each command, so a later command sees what the earlier
            // one changed.
            Host.Frames.Step();
        }
        return output;
    }

    // A command that opens the file dialog, answered with the path.
    public string Dialog(string command, string path)
    {
        // The path replaces the console's input, where the dialog reads its answer.
        Console.SetIn(new StringReader(path));
        return Do(command);
    }

    // A slide added through the service, once its first video is on it.
    public Lessons.Slides.Slide AddSlide(string name)
    {
        Service.AddSlide();
        var slide = Lesson.Slides.Last();
        Service.RenameSlide(slide.Id, name);
        // The background may not be set yet when AddSlide returns; the wait keeps callers from
        // getting a slide without its video.
        Wait(() => slide.Background != null, "first video on the slide");
        return slide;
    }

    public void Dispose() => App.Dispose();

    public static T F<T>(object target, string field)
    {
        // Walks from the runtime type up through the base types, looking only at each type's own
        // fields, so private fields declared on a base class are found. A name that no type
        // declares ends in a NullReferenceException once t passes object.
        for (var t = target.GetType(); ; t = t.BaseType)
            if (t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) is FieldInfo f)
                return (T)f.GetValue(target);
    }

    public static string Temp(string name)
    {
        // Each call makes a new temp subdirectory, so files with the same name never clash; a name
        // with folders, like inbraak/weg.png, gets those folders created.
        var file = Path.Combine(Directory.CreateTempSubdirectory("creator").FullName, name);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        return file;
    }

    /// <summary>
    /// Only width and height are chosen; the pixels are left as the new texture has them.
    /// </summary>
    public static string Png(int width, int height, string name = "strand.png") => Write(Temp(name), new Texture2D(width, height).EncodeToPNG());

    public static string Write(string file, byte[] bytes)
    {
        File.WriteAllBytes(file, bytes);
        return file;
    }

    // ftyp, then moov/mvhd with the duration: what the video player reads of an MP4.
    public static string Mp4(int seconds)
    {
        // Big-endian, as MP4 box fields are.
        static byte[] U32(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        // A box is its 4-byte size, which counts the 8-byte header, then its type and its
        // contents.
        static byte[] Box(string type, params byte[][] parts) =>
            U32((uint)parts.Sum(p => p.Length) + 8).Concat(Encoding.ASCII.GetBytes(type)).Concat(parts.SelectMany(p => p)).ToArray();
        // Version 0 mvhd: 12 zero bytes for version, flags and the two times, a timescale of 600
        // units per second, a duration of seconds × 600 (18000 for 30 s), then 80 zero bytes for
        // the remaining fields; with its header the box is 108 bytes.
        var mvhd = Box("mvhd", new byte[12], U32(600), U32((uint)seconds * 600), new byte[80]);
        // ftyp holds brand isom and a zero minor version (16 bytes), and moov wraps mvhd (116
        // bytes), 132 bytes in all.
        return Write(Temp("video.mp4"), Box("ftyp", Encoding.ASCII.GetBytes("isom"), new byte[4]).Concat(Box("moov", mvhd)).ToArray());
    }
}
