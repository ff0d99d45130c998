using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Obletro.Api;
using Obletro.Creator;
using Obletro.Data.Api.Model;
using Obletro.Lessons;
using Obletro.Lessons.Slides;
using Obletro.Library;
using static Obletro.Library.PlayerPrefsPreloadSelector;
using Obletro.Tests.Support;
using Obletro.UI;
using Obletro.UI.Popup;
using Obletro.Utilities;
using TalviRen.Caching;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Obletro.Tests
{
    /// <summary>The library jobs through the host's commands, logged in against the content server stand-in.</summary>
    [Collection("Engine")]
    public class LibraryJobsTests : IDisposable
    {
        readonly App app;
        /// <summary>
        /// Six hex characters from a new GUID, appended to titles so this test's items can be found
        /// by title on the server.
        /// </summary>
        readonly string tag = Guid.NewGuid().ToString("N")[..6];

        /// <summary>
        /// The server has to run before the App logs in, and Settle waits out any loading popup or
        /// cache sync that is still running before a test starts clicking.
        /// </summary>
        public LibraryJobsTests()
        {
            ContentServer.Start();
            app = new App();
            app.Login();
            Settle();
        }

        /// <summary>
        /// Settles first so no library load or cache sync is still running when the App is
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            Settle();
            app.Dispose();
        }

        [Fact]
        public void BrowseListsLessonsAndVideosWithThumbnailsAndBothPaginationsMove()
        {
            // Eleven of each, one more than the first page holds in the assertions below. Only the
            // newest video carries a suffix, to show that the row hides it.
            var lessons = Enumerable.Range(0, 11).Select(i => Lesson("Les" + i + tag)).ToList();
            var videos = Enumerable.Range(0, 11).Select(i => Video("Vid" + i + tag + (i == 10 ? "_eac_lr" : ""))).ToList();
            Reload();

            // Newest first: Les10 down to Les1 fill the first page, and Les0, the oldest, is left
            // for page 2.
            Assert.Equal(lessons.Skip(1).Reverse(), Ids("contentParent"));
            var newest = Rows("videoContentParent")[0];
            // The row title drops the _eac_lr suffix, and a thumbnail sprite is loaded whose
            // texture the test expects to be 64 wide.
            Assert.Equal(("Vid10" + tag, 64), (Text(newest, "title"), newest.transform.Find("thumbnail").GetComponent<Image>().sprite.texture.width));
            Assert.DoesNotContain(videos[0], Ids("videoContentParent"));

            // The lesson paging is moved by the cloned page button labelled 2, the video paging by
            // its nextPage button.
            app.Do($"call {Ref<PageNumber>(p => p.transform.parent.name == "lessonPagination" && p.name.Contains("Clone") && Text(p, "pageNumber") == "2")}.OnClick");
            Settle();
            Assert.Contains(lessons[0], Ids("contentParent"));
            app.Do($"call {Ref<PageNumber>(p => p.transform.parent.name == "videoPagination" && p.name == "nextPage")}.OnClick");
            Settle();
            Assert.Contains(videos[0], Ids("videoContentParent"));
        }

        [Fact]
        public void UploadCancelsOrUploadsTheChosenFileWithSuffixVisibilityAndProgress()
        {
            var name = "Reis " + tag + " over de lange bochtige bergwegen van Noorwegen in de zomer";
            var file = Mp4(Path.Combine(app.DataPath, name + ".mp4"));
            // Two answers are queued on standard input for the file choice. The empty line is used
            // by the first open, which the assertion below expects to leave no popup. The file
            // path is used by the second open.
            Console.SetIn(new StringReader("\n" + file + "\n"));
            app.Do("call LibraryUI.OpenUploadPopup");
            // The condition never holds, so this runs the engine for the whole 0.1 to give a popup
            // time to appear if one would.
            app.RunUntil(() => false, 0.1f);
            Assert.Null(Object.FindObjectOfType<UploadVideoUI>());

            app.Do("call LibraryUI.OpenUploadPopup");
            var popup = Object.FindObjectOfType<UploadVideoUI>();
            // The title field is filled from the file name, cut to its first 50 characters.
            Assert.Equal(name[..50], Text(popup, "titleInput"));
            app.Do("set UploadVideoUI.projectionDrowdown 1");
            app.Do("set UploadVideoUI.stereoPackingDropdown 2");
            // Ref picks the SlideToggle inside this popup; the assertion below expects Public
            // visibility after this toggle.
            app.Do($"call {Ref<SlideToggle>(t => t.transform.IsChildOf(popup.transform))}.Toggle");
            // Found now, while the popup still exists; after the upload FindObjectOfType no longer
            // finds it.
            var progress = popup.transform.Find("progressText").GetComponent<TMP_Text>();
            app.Do("call UploadVideoUI.Upload");
            Until(() => Object.FindObjectOfType<UploadVideoUI>() == null, "upload");

            Assert.Equal("100%", progress.text);
            var stored = Await(Api.GetVideoAsync(Await(Api.GetAllVideoFiles(1)).Results.Single(v => v.Title.StartsWith(name[..50])).Id));
            // With projection 1 and stereo packing 2 the stored title gets the _eac_lr suffix,
            // while the library row below shows it without.
            Assert.Equal((name[..50] + "_eac_lr", VideoFileDetailsBody.VisibilityEnum.Public), (stored.Title, stored.Visibility));
            Settle();
            Assert.Equal(name[..50], Text(Rows("videoContentParent").Single(r => r.ID == stored.Id), "title"));

            // The chosen file is gone by the time Upload is pressed: an error, and the popup closes.
            var gone = Mp4(Path.Combine(app.DataPath, "weg.mp4"));
            Console.SetIn(new StringReader(gone + "\n"));
            app.Do("call LibraryUI.OpenUploadPopup");
            // Removed after the popup was opened with this path but before Upload is pressed.
            File.Delete(gone);
            app.Do("call UploadVideoUI.Upload");
            Until(() => Object.FindObjectOfType<UploadVideoUI>() == null && app.Do("show ErrorPopup").Contains("video te uploaden"), "failed upload reported");
        }

        [Fact]
        public void EditLoadsTheSuffixAndSavesTheEditedTitleWithTheChosenSuffixAndVisibility()
        {
            // The _eac_tb suffix is expected to load as value 1 in both dropdowns.
            var id = Video("Bewerk" + tag + "_eac_tb");
            Reload();

            app.Do($"call {Row(id)}.EditClicked");
            Until(() => Object.FindObjectOfType<EditVideoPopup>() is { } p && Text(p, "titleInput") == "Bewerk" + tag, "edit popup load");
            Assert.Contains("projectionDrowdown: dropdown 1", app.Do("show EditVideoPopup"));
            Assert.Contains("stereoPackingDropdown: dropdown 1", app.Do("show EditVideoPopup"));
            app.Do("set EditVideoPopup.titleInput Bewerkt" + tag);
            app.Do("set EditVideoPopup.projectionDrowdown 0");
            // The expected saved title below shows that projection 0 adds nothing and stereo
            // packing 2 adds _lr.
            app.Do("set EditVideoPopup.stereoPackingDropdown 2");
            // Matches the SlideToggle that has the edit popup among its parents.
            app.Do($"call {Ref<SlideToggle>(t => t.GetComponentInParent<EditVideoPopup>() != null)}.Toggle");
            app.Do("call EditVideoPopup.SaveVideo");
            Until(() => Object.FindObjectOfType<EditVideoPopup>() == null, "save");

            var video = Await(Api.GetVideoAsync(id));
            Assert.Equal(("Bewerkt" + tag + "_lr", VideoFileDetailsBody.VisibilityEnum.Public), (video.Title, video.Visibility));
        }

        [Fact]
        public void DeleteAfterConfirmRemovesVideoAndLessonAndTheirPreloadMarks()
        {
            var video = Video("Weg" + tag);
            var lesson = Lesson("Weg" + tag, video);
            // Both marks are written straight into the stored preload selection, so the deletes
            // are what must remove them.
            AddPreloadedMedia(video);
            AddPreloadedLesson(lesson);
            Reload();

            app.Do($"call {Row(video)}.DeleteClicked");
            // OnClose dismisses without deleting: after running 0.2 the video is still on the
            // server.
            app.Do("call ConfirmPopup.OnClose");
            app.RunUntil(() => false, 0.2f);
            Assert.Contains(video, Await(Api.GetAllVideoFiles(1)).Results.Select(v => v.Id));
            app.Do($"call {Row(video)}.DeleteClicked");
            app.Do("call ConfirmPopup.OnConfirm");
            Until(() => Rows("videoContentParent").All(r => r.ID != video), "video delete");
            // false leaves out the forced list, so this checks only the chosen marks.
            Assert.DoesNotContain(video, GetPreloadedMedia(false));
            Settle();
            app.Do($"call {Row(lesson)}.DeleteClicked");
            Assert.Contains("deze les wilt verwijderen", app.Do("show ConfirmPopup"));
            app.Do("call ConfirmPopup.OnConfirm");
            Until(() => Rows("contentParent").All(r => r.ID != lesson), "lesson delete");
            Assert.DoesNotContain(lesson, GetPreloadedLessons());

            Assert.DoesNotContain(video, Await(Api.GetAllVideoFiles(1)).Results.Select(v => v.Id));
            Assert.DoesNotContain(lesson, Await(Api.GetAllLessonsAsync(1)).Results.Select(l => l.Id));
        }

        [Fact]
        public void ShareShowsNoCodeThenGeneratesCopiesShowsAndRemovesIt()
        {
            var lesson = Lesson("Deel" + tag);
            Reload();
            app.Do($"call {Row(lesson)}.ShareClicked");
            // The new lesson has no share code yet, so the empty container shows once loading
            // ends.
            Until(() => Shown("noSharecodeContainer"), "share popup load");

            app.Do("call SharePopup.GenerateSharecode");
            Until(() => Shown("sharecodeContainer"), "generate");
            var code = Text(Object.FindObjectOfType<SharePopup>(), "shareCodeText");
            // The code on screen is eight characters and is the same as the one the server now
            // holds.
            Assert.Equal((8, code), (code.Length, Await(Api.GetLessonDetailsAsync(lesson)).sharing_code));
            app.Do("call SharePopup.CopySharecode");
            Assert.Equal(code, GUIUtility.systemCopyBuffer);
            app.Do("call SharePopup.OnClickClose");
            app.Do($"call {Row(lesson)}.ShareClicked");
            // Reopening shows the stored code, and exactly one SharePopup is found, so the closed
            // one is gone.
            Until(() => Shown("sharecodeContainer") && Object.FindObjectsOfType<SharePopup>().Length == 1, "code shown again");

            app.Do("call SharePopup.RemoveSharecode");
            Until(() => Shown("noSharecodeContainer"), "remove");
            Assert.Null(Await(Api.GetLessonDetailsAsync(lesson)).sharing_code);
        }

        [Fact]
        public void AddByCodeCopiesTheLessonPointsItsSlidesAtTheCopiesAndAnUnknownCodeShowsAnError()
        {
            long first = Video("Gedeeld1" + tag), second = Video("Gedeeld2" + tag);
            var original = Lesson("Gedeeld" + tag, first, second);
            // Shared directly through the API, so only the add-by-code flow runs through the UI.
            var code = Await(Api.ShareLesson(original)).sharing_code;

            app.Do("call LibraryUI.OpenAddShareCodePopup");
            // Seven characters leave the add button disabled; the full code enables it.
            app.Do("set AddShareCodePopup.shareCodeText " + code[..7]);
            Assert.Contains("addButton: (not interactable)", app.Do("show AddShareCodePopup"));
            app.Do("set AddShareCodePopup.shareCodeText " + code);
            Assert.DoesNotContain("not interactable", app.Do("show AddShareCodePopup"));
            app.Do("call AddShareCodePopup.AddContent");
            Until(() => Object.FindObjectOfType<AddShareCodePopup>() == null, "add");

            var copy = Await(Api.GetAllLessonsAsync(1)).Results.Single(l => l.Title == "Gedeeld" + tag && l.Id != original);
            var videos = Await(Api.GetLessonDetailsAsync(copy.Id)).video_files;
            // Each video of the copy is a new file whose CopyOf is the original, in the original
            // order.
            Assert.Equal(new[] { first, second }, videos.Select(v => Await(Api.GetVideoDetailsAsync(v)).CopyOf.Id));
            var zip = Path.Combine(app.DataPath, "copy.zip");
            Await(Api.DownloadLessonAsync(copy.Id, zip));
            ZipFile.ExtractToDirectory(zip, zip + "-files");
            // The copy's lesson.json has its slides pointing at the copied videos' ids, not at the
            // originals.
            Assert.Equal(videos, FileHelper.LoadLesson(Path.Combine(zip + "-files", "lesson.json")).Slides.Select(s => s.Background.VideoId));
            Settle();
            Assert.Contains(copy.Id, Ids("contentParent"));

            app.Do("call LibraryUI.OpenAddShareCodePopup");
            app.Do("set AddShareCodePopup.shareCodeText ZZZZZZZZ");
            app.Do("call AddShareCodePopup.AddContent");
            // An unknown code shows an error that names the code.
            Until(() => app.Do("show ErrorPopup").Contains("share code 'ZZZZZZZZ'"), "error popup");
        }

        [Fact]
        public void PreloadDownloadsALessonWithItsLockedVideosCancelUnmarksFailureOffersRetryAndClearEmpties()
        {
            // first and second belong to the lesson, and other is preloaded on its own. broken
            // gets no zip, because Lesson uploads one only when it has videos. deleted is removed
            // from the server later. refused is asked for under a refused token.
            long first = Video("Pre1" + tag), second = Video("Pre2" + tag), other = Video("Pre3" + tag);
            var lesson = Lesson("Pre" + tag, first, second);
            var broken = Lesson("Kapot" + tag);
            var deleted = Lesson("Verwijderd" + tag);
            var refused = Video("Pre4" + tag);
            Reload();
            var library = Get<LibraryController>();

            app.Do($"call {Row(lesson)}.PreloadToggleChanged true");
            // Preloading a lesson also fetches each of its videos.
            Until(() => library.TryGetLessonFile(lesson, out _) && library.TryGetVideoFile(first, out _) && library.TryGetVideoFile(second, out _), "preload");
            Settle();
            var cache = Path.Combine(Application.persistentDataPath, "file_cache");
            // Sorted file names show the cache holds the lesson zip and the two videos and nothing
            // else.
            Assert.Equal($"lesson_{lesson}_downloaded.zip media_{first}_downloaded.mp4 media_{second}_downloaded.mp4",
                string.Join(" ", Directory.GetFiles(cache).Select(Path.GetFileName).OrderBy(f => f)));
            // Both videos show as checked, with a toggle that cannot be changed while the lesson
            // needs them.
            Assert.Equal(new[] { (true, false), (true, false) }, Rows("videoContentParent").Where(r => r.ID == first || r.ID == second)
                .Select(r => (r.PreloadChecked, r.transform.Find("toggle").GetComponent<Toggle>().interactable)));

            app.Do($"call {Row(other)}.PreloadToggleChanged true");
            Until(() => Object.FindObjectOfType<FullScreenLoadingPopup>() != null, "download popup");
            // Cancelling the running download unmarks the video and leaves no cached file, with no
            // retry popup.
            app.Do("call FullScreenLoadingPopup.Cancel");
            Settle();
            Assert.DoesNotContain(other, GetPreloadedMedia());
            Assert.False(library.TryGetVideoFile(other, out _) || Rows("videoContentParent").Single(r => r.ID == other).PreloadChecked);
            Assert.Null(Object.FindObjectOfType<ConfirmPopup>());

            // This lesson has no zip on the server, so its download fails and the retry popup is
            // offered.
            app.Do($"call {Row(broken)}.PreloadToggleChanged true");
            Until(() => app.Do("show ConfirmPopup").Contains("Wil je het opnieuw proberen?"), "retry popup");
            var retry = Object.FindObjectOfType<ConfirmPopup>();
            app.Do("call ConfirmPopup.OnConfirm");
            // Confirming retries; it fails again and a new ConfirmPopup, a different object,
            // appears.
            Until(() => Object.FindObjectOfType<ConfirmPopup>() is { } again && again != retry, "retry");

            app.Do("call ConfirmPopup.OnClose");
            // Clearing empties the cache folder and the preloaded lesson list.
            app.Do("call ClearButton.OnClicked");
            Assert.Empty(Directory.GetFiles(cache));
            Assert.Empty(GetPreloadedLessons());

            // A lesson deleted on the server meanwhile: an error, and it is unmarked again.
            Await(Api.DeleteVideo360Async(deleted));
            app.Do($"call {Row(deleted)}.PreloadToggleChanged true");
            Until(() => app.Do("show ErrorPopup").Contains("les details"), "error popup");
            Assert.DoesNotContain(deleted, GetPreloadedLessons());
            Assert.False(Rows("contentParent").Single(r => r.ID == deleted).PreloadChecked);
            app.Do("call ErrorPopup.Close");

            // The server refuses the details request (an expired session): the retry popup is offered.
            Api.SetBearerToken("verlopen");
            app.Do($"call {Row(refused)}.PreloadToggleChanged true");
            // The token is set again on every check so it stays the refused value for the whole
            // wait.
            Until(() => { Api.SetBearerToken("verlopen"); return app.Do("show ConfirmPopup").Contains("Wil je het opnieuw proberen?"); }, "retry popup after refused details");
        }

        /// <summary>
        /// Services come from the loaded scene's dependency container.
        /// </summary>
        ApiService Api => Get<ApiService>();
        T Get<T>() => app.Scene.Context.Container.Resolve<T>();
        T Await<T>(Task<T> task)
        {
            Await((Task)task);
            return task.Result;
        }
        /// <summary>
        /// Steps the engine until the task completes, up to 30. GetResult then rethrows a failed
        /// task's exception directly, not wrapped in an AggregateException.
        /// </summary>
        void Await(Task task)
        {
            Assert.True(app.RunUntil(() => task.IsCompleted, 30), "request did not finish");
            task.GetAwaiter().GetResult();
        }
        /// <summary>
        /// The failure message lists every error the App has logged, to show why the wait ran out.
        /// </summary>
        void Until(Func<bool> condition, string what) => Assert.True(app.RunUntil(condition, 30), what + " did not happen: " + string.Join("\n", app.Errors));
        /// <summary>
        /// Idle means no full-screen loading popup and no cache sync in progress.
        /// </summary>
        void Settle() => Until(() => Object.FindObjectOfType<FullScreenLoadingPopup>() == null && !Get<CacheManager>().CacheInProgress, "library load");
        void Reload()
        {
            Get<LibraryRepository>().ForceUpdateLibrary();
            Settle();
        }
        static List<long> Ids(string parent) => Rows(parent).Select(r => r.ID).ToList();

        /// <summary>
        /// Reads the input field's text when the child has one, else its plain TMP text.
        /// </summary>
        static string Text(Component c, string child) => c.transform.Find(child) is var t && t.GetComponent<TMP_InputField>() is { } input ? input.text : t.GetComponent<TMP_Text>().text;
        /// <summary>
        /// True only when the named container is active and the loading container is not, so a
        /// half-loaded popup does not count.
        /// </summary>
        static bool Shown(string container) => Object.FindObjectOfType<SharePopup>() is { } p && p.transform.Find(container).gameObject.activeSelf
            && !p.transform.Find("loadingContainer").gameObject.activeSelf;
        /// <summary>
        /// GetComponentsInChildren without includeInactive skips inactive objects, so only shown UI
        /// is found.
        /// </summary>
        static List<T> Active<T>() => EngineLoop.Roots.Where(r => r.activeSelf).SelectMany(r => r.GetComponentsInChildren<T>()).ToList();
        static List<LibraryContent> Rows(string parent) => Active<LibraryContent>().Where(r => r.transform.parent.name == parent).ToList();
        /// <summary>
        /// Builds the reference the host's commands take: the type name and the index among active
        /// instances, or -1 when none matches.
        /// </summary>
        static string Ref<T>(Func<T, bool> match) where T : Component => $"{typeof(T).Name}[{Active<T>().FindIndex(c => match(c))}]";
        static string Row(long id) => Ref<LibraryContent>(r => r.ID == id);

        /// <summary>
        /// Uploads a fresh clip as Private and looks its id up by exact title on page 1, so the
        /// title must be unique and still on that page.
        /// </summary>
        long Video(string title)
        {
            Await(Api.UploadVideoAsync(new FileInfo(Mp4(Path.Combine(app.DataPath, "clip.mp4"))), title, VideoFile.VisibilityChoicesEnum.Private, _ => { }));
            return Await(Api.GetAllVideoFiles(1)).Results.First(v => v.Title == title).Id;
        }

        /// <summary>A lesson; with videos, its zip (one slide a video) is uploaded too.</summary>
        long Lesson(string title, params long[] videos)
        {
            // Lessons are created through the Video360 endpoint with their video list.
            var id = Await(Api.CreateVideo360Async(new Video360CreateBody(title) { VideoFiles = videos.ToList() })).Id;
            if (videos.Length == 0)
                return id;
            var folder = Path.Combine(app.DataPath, "lesson" + id);
            var lesson = new Lesson { Name = title };
            // One slide per video, its background pointing at that video's id.
            lesson.Slides.AddRange(videos.Select(v => new Slide { Name = "Dia", Id = Guid.NewGuid(), Background = new Media360 { VideoId = v } }));
            FileHelper.SaveLesson(lesson, Path.Combine(Directory.CreateDirectory(folder).FullName, "lesson.json"));
            // The edit data lists the videos as added; both JSON files are then zipped from the
            // folder and uploaded as the lesson's content.
            FileHelper.SaveLessonEditData(new LessonEditData { AddedVideos = videos.ToList(), AddedImages = new() }, Path.Combine(folder, "editData.json"));
            ZipFile.CreateFromDirectory(folder, folder + ".zip");
            Await(Api.UploadLessonAsync(id, new FileInfo(folder + ".zip"), _ => { }));
            return id;
        }

        /// <summary>A two-second MP4: ftyp, moov (mvhd, trak with tkhd), a little mdat.</summary>
        static string Mp4(string path)
        {
            // Each box is a 4-byte size that counts its own 8-byte header, then the 4-letter type,
            // then the body; mdat with 4096 bytes gets size 4104.
            static byte[] Box(string type, params byte[][] parts)
            {
                var body = parts.SelectMany(p => p).ToArray();
                // Reversing BitConverter's bytes writes the size big-endian on a little-endian
                // host.
                return BitConverter.GetBytes(8 + body.Length).Reverse().Concat(Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
            }
            static byte[] U32(int v) => BitConverter.GetBytes(v).Reverse().ToArray();
            File.WriteAllBytes(path, Box("ftyp", Encoding.ASCII.GetBytes("isom"), U32(512)).Concat(Box("moov",
                    Box("mvhd", new byte[4], U32(0), U32(0), U32(600), U32(1200), new byte[80]),
                    Box("trak", Box("tkhd", new byte[] { 0, 0, 0, 3 }, new byte[72], U32(3840 << 16), U32(1920 << 16)))))
                .Concat(Box("mdat", new byte[4096])).ToArray());
            return path;
        }
    }
}
