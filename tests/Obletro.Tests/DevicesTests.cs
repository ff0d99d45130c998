/*
 * Runs the logged-in app end to end against a local content server, with simulated headsets that
 * are either a separate dotnet process on test discovery ports or raw TCP clients. Headsets starts
 * that process, gathers its output lines under a lock and restores the default discovery ports
 * when disposed. Start logs in, opens the students tab and ticks students in the selection popup.
 * The tests then drive the UI through app.Do text commands and poll with Until, which runs the app
 * until a condition holds or fails the test after a timeout. Server is a second API client that
 * uploads the content for the lesson test, which deletes it again in a finally block, and
 * LessonZip builds that lesson's archive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using NetworkDiscoveryUnity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obletro.Dashboard.CreateGroups;
using Obletro.DeviceCommunication.Data;
using Obletro.Library;
using Obletro.Tests.Support;
using Obletro.VideoPlayer;
using Xunit;

namespace Obletro.Tests
{
    /// <summary>The headset stand-in as a process on test discovery ports; what it prints is kept.</summary>
    sealed class Headsets : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// Filled from the process's output event and read from the test thread, so every access
        /// takes a lock on it.
        /// </summary>
        readonly List<string> lines = new List<string>();

        public Headsets(int count, bool wait = false)
        {
            // The discovery ports are static, so they are set before the stub starts, letting app
            // and stub meet on 28888/28889; Dispose restores 18888/18889 for the tests that
            // follow.
            NetworkDiscovery.ServerPort = 28888;
            NetworkDiscovery.ClientPort = 28889;
            var dll = Path.Combine(Repository.Root, "stubs/Headset/bin/Debug/net10.0/Headset.dll");
            // Standard input is redirected so Send can type commands to the stub, and standard
            // output so its lines can be checked; --wait is added only when wait is true.
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --count {count} --discovery-port 28889 --teacher-port 28888" + (wait ? " --wait" : ""))
                { RedirectStandardInput = true, RedirectStandardOutput = true });
            // A null Data marks the end of the output stream and is skipped.
            process.OutputDataReceived += (_, e) => { lock (lines) if (e.Data != null) lines.Add(e.Data); };
            process.BeginOutputReadLine();
        }

        /// <summary>
        /// Substring count, so the text "HEADSET-1" would also match a line naming "HEADSET-10".
        /// </summary>
        public int Count(string text) { lock (lines) return lines.Count(l => l.Contains(text)); }
        public bool Printed(string text) => Count(text) > 0;
        public void Send(string command) => process.StandardInput.WriteLine(command);

        public void Dispose()
        {
            // Asks the stub to quit, waits up to 5 seconds and kills it otherwise; the ports are
            // reset whether or not the process had already exited.
            if (!process.HasExited) { Send("quit"); if (!process.WaitForExit(5000)) process.Kill(); }
            NetworkDiscovery.ServerPort = 18888;
            NetworkDiscovery.ClientPort = 18889;
        }
    }

    [Collection("Engine")]
    public class DevicesTests
    {
        static T Resolve<T>(App app) => app.Scene.Context.Container.Resolve<T>();

        /// <summary>
        /// Fails the test with the given text when the condition does not hold within the time
        /// limit, 30 by default.
        /// </summary>
        static void Until(App app, Func<bool> condition, string what, float seconds = 30) => Assert.True(app.RunUntil(condition, seconds), what);

        /// <summary>Each command, then a frame (objects destroyed by the last one are gone).</summary>
        static void Do(App app, params string[] commands)
        {
            foreach (var command in commands)
            {
                app.Do(command);
                // Stepping a frame after each command lets objects destroyed by it disappear
                // before the next command looks them up by name.
                Obletro.Host.Frames.Step();
            }
        }

        /// <summary>
        /// Start with no action before login; with no students the app is left on the students tab.
        /// </summary>
        static App Start(params int[] students) => Start(null, students);

        /// <summary>Logged in, on the students tab, with these students (by popup row, all-students list) added.</summary>
        static App Start(Action beforeLogin, params int[] students)
        {
            // The content server must be up before the App logs in.
            ContentServer.Start();
            var app = new App();
            // Runs after the App exists but before login, so values it writes, such as player
            // prefs, are in place when the login runs.
            beforeLogin?.Invoke();
            app.Do("set NetworkDiscoveryService.discoveryUpdateTime 1");
            app.Login();
            app.RunUntil(() => false, 0.5f); // Navigation starts on the library tab
            app.Do("call Navigation.GoToTab 1");
            if (students.Length == 0)
                return app;
            app.Do("call StudentListTable.OpenStudentSelect");
            // Polls until a known entry shows in the popup, which means the student list has
            // loaded.
            Until(app, () => app.Do("show SelectStudentsPopup").Contains("Milan van Dijk"), "students listed");
            // Each index is a row in the all-students list of the popup.
            foreach (var i in students)
                app.Do($"set StudentOption[{i}].toggle true");
            app.Do("call SelectStudentsPopup.Close");
            return app;
        }

        [Fact]
        public void HeadsetsAreDiscoveredRegisterAndLeave()
        {
            // Two stub headsets and one student, so one headset gets paired and the other waits.
            using var headsets = new Headsets(2);
            using var app = Start(0);
            // A short not-seen time lets silent headsets drop out within Until's time limit.
            app.Do("set NetworkDiscoveryService.removeAfterNotSeenTime 3");

            // The storage figures come from the stub's report, so seeing them means discovery
            // worked.
            Until(app, () => app.Do("show SimpleTable").Contains("\"38500 MB / 64000 MB\""), "headsets discovered");
            Until(app, () => headsets.Printed("HEADSET-1: AssignStudent student=\"Anna Bakker\" teacher=\"Vera Viewer\""), "HEADSET-1 paired");
            Until(app, () => app.Do("show Row").Contains("vrIDText: \"HEADSET-2\"\n  assignedToText: \"-\"\n  batteryText: \"93%\"\n  onlineText: \"Waiting for student\""), "HEADSET-2 waits");
            // The student table shows what the headset reports back after pairing.
            Until(app, () => app.Do("show SimpleTable").Contains("\"Anna Bakker\"\n    simpleValue(Clone)\n      textField: \"Vera Viewer\""), "student reported by the headset");

            // The stub drops its first headset's connection; its student returns to waiting and
            // the device leaves the rows.
            headsets.Send("drop 1");
            Until(app, () => app.Do("show Row").Contains("studentText: \"Anna Bakker\"\n  classText: \"-\"\n  vrIDText: \"-\""), "student waits again");
            Assert.DoesNotContain("HEADSET-1", app.Do("show Row"));

            // Once the stub quits, its headsets stop answering discovery and are removed after the
            // not-seen time.
            headsets.Send("quit");
            Until(app, () => !app.Do("show SimpleTable").Contains("HEADSET"), "silent headsets dropped out");
            Assert.Empty(app.Errors);
        }

        [Fact]
        public void MessagesSharingAChunkAreAllReadAndBadBytesAreDropped()
        {
            using var app = Start();
            var devices = Resolve<Obletro.StudentDeviceManagement.StudentDevicesRepository>(app);
            // Serializes one registration message with BinaryFormatter, in the form the headsets
            // send.
            static byte[] Register(string id)
            {
                using var graph = new MemoryStream();
#pragma warning disable SYSLIB0011 // the headsets' protocol
                new BinaryFormatter().Serialize(graph, new ClientMessage(ClientMessageType.RegisterAttendance, id));
#pragma warning restore SYSLIB0011
                return graph.ToArray();
            }
            using var headset = new TcpClient();
            // Connects straight to the app's listener on port 5042, without discovery.
            headset.Connect(IPAddress.Loopback, 5042);
            // Both messages go out in a single write, so one read may hold both, and each must be
            // parsed for two devices to appear.
            headset.GetStream().Write(Register("T-1").Concat(Register("T-2")).ToArray());
            Until(app, () => devices.AllDevices.Count() == 2, "both messages of one chunk read");

            // Bytes that are not a message raise a SerializationException, which shows up in
            // app.Errors.
            headset.GetStream().Write(Encoding.ASCII.GetBytes("no message at all, only some text"));
            Until(app, () => app.Errors.Any(e => e.Contains("SerializationException")), "bad bytes refused");
            // After the bad bytes, the same connection still delivers the next message.
            headset.GetStream().Write(Register("T-3"));
            Until(app, () => devices.AllDevices.Count() == 3, "the next message read");
        }

        [Fact]
        public void PopupSearchesAfterTypingIgnoresStaleAnswersAndAddsStudents()
        {
            using var app = Start();
            app.Do("call StudentListTable.OpenStudentSelect");
            app.Do("set SelectStudentsPopup.textField bram");
            // Right after typing, no options are shown yet: the search starts only after a pause
            // in typing.
            app.RunUntil(() => false, 0.6f);
            Assert.DoesNotContain("studentOption", app.Do("show SelectStudentsPopup"));

            // The results heading naming the query appears once the search has run.
            Until(app, () => app.Do("show SelectStudentsPopup").Contains("Resultaat van 'bram'"), "search ran");
            var popup = app.Do("show SelectStudentsPopup");
            Assert.Contains("\"Bram Janssen\"", popup);
            Assert.DoesNotContain("Anna", popup);
            // Ticking an option adds that student to the students table at once.
            app.Do("set StudentOption[0].toggle true");
            app.RunUntil(() => false, 0.2f);
            Assert.Contains("studentText: \"Bram Janssen\"", app.Do("show Row"));

            // Clearing the field brings back the full list.
            app.Do("set SelectStudentsPopup.textField ");
            Until(app, () => app.Do("show SelectStudentsPopup").Contains("Alle studenten"), "all students");
            // SelectAll adds all 10 listed students and the button turns into a deselect; pressed
            // again, it removes them all.
            app.Do("call SelectStudentsPopup.SelectAll");
            Assert.Equal(10, Resolve<Obletro.StudentDeviceManagement.StudentDevicesRepository>(app).AllStudents.Count());
            Assert.Contains("Deselecteer alles", app.Do("show SelectStudentsPopup"));
            app.Do("call SelectStudentsPopup.SelectAll");
            Assert.Empty(Resolve<Obletro.StudentDeviceManagement.StudentDevicesRepository>(app).AllStudents);
            Assert.Empty(app.Errors);
        }

        [Fact]
        public void ForcedHeadsetsConnectAndArePairedAssignedDividedAndDisconnected()
        {
            // With --wait the stub headsets are only discovered; they connect when the teacher
            // forces them.
            using var headsets = new Headsets(3, wait: true);
            using var app = Start();
            Until(app, () => app.Do("show SimpleTable").Contains("HEADSET-3"), "headsets discovered");
            // Clicking two discovered rows forces those headsets to connect; the third never does,
            // as the end of the test checks.
            app.Do("click SimpleRow[2] 0 0");
            app.Do("click SimpleRow[3] 0 0");
            Until(app, () => headsets.Printed("HEADSET-1: connected") && headsets.Printed("HEADSET-2: connected"), "forced headsets connect");

            app.Do("call StudentListTable.OpenStudentSelect");
            Until(app, () => app.Do("show SelectStudentsPopup").Contains("Milan van Dijk"), "students listed");
            foreach (var i in new[] { 0, 1, 2 })
                app.Do($"set StudentOption[{i}].toggle true");
            app.Do("call SelectStudentsPopup.Close");
            // The connected headsets are paired with the ticked students in order.
            Until(app, () => headsets.Printed("HEADSET-2: AssignStudent student=\"Hanna Bos\""), "paired in order");
            Assert.True(headsets.Printed("HEADSET-1: AssignStudent student=\"Anna Bakker\""));

            app.RunUntil(() => false, 0.2f);
            // The device dropdown lists the students; option 2 moves the third listed student onto
            // the first headset.
            Assert.Contains("[Gijs Dekker | Anna Bakker | Hanna Bos]", app.Do("show DeviceActions"));
            app.Do("set DeviceActions[0].dropdown 2");
            Until(app, () => headsets.Printed("HEADSET-1: AssignStudent student=\"Hanna Bos\""), "assigned");
            // Division gives the student left waiting to the second headset.
            app.Do("call StudentListTable.DivideDevicesOverStudents");
            Until(app, () => headsets.Printed("HEADSET-2: AssignStudent student=\"Gijs Dekker\""), "divided");

            app.RunUntil(() => false, 0.2f);
            // Disconnecting the second device closes the stub's connection and leaves its student
            // waiting with no class.
            app.Do("call DeviceActions[1].Disconnect");
            Until(app, () => headsets.Printed("HEADSET-2: connection closed by the teacher"), "disconnected");
            Until(app, () => app.Do("show Row").Contains("studentText: \"Gijs Dekker\"\n  classText: \"-\""), "student waits");
            Assert.False(headsets.Printed("HEADSET-3: connected"));
            Assert.Empty(app.Errors);
        }

        [Fact]
        public void GroupsTakeNewStudentsMoveThemAndRemoveAfterConfirm()
        {
            // Three students, who start in group 1.
            using var app = Start(0, 1, 2);
            var groups = Resolve<GroupsRepository>(app);
            // Tab 4 is the groups page.
            app.Do("call Navigation.GoToTab 4");
            app.RunUntil(() => false, 0.1f);
            var page = app.Do("show CreateGroups");
            // With only group 1 present its remove button is disabled, and its three student
            // toggles are ticked and cannot be changed.
            Assert.Contains("removeButton: (not interactable)", page);
            Assert.Equal(3, page.Split("[x] (not interactable)").Length - 1);

            // Each AddGroup is followed by ticking a student in the new group's list, moving one
            // student into group 2 and one into group 3.
            Do(app, "call CreateGroups.AddGroup", "set StudentOption[3].toggle true", "call CreateGroups.AddGroup", "set StudentOption[7].toggle true");
            Assert.Equal(new[] { 1, 1, 1 }, groups.Groups.OrderBy(g => g.Index).Select(g => g.Students.Count()));
            // SelectAll on group 2 takes every student, including the one from group 3.
            app.Do("call CreateGroupUI[1].SelectAll");
            Assert.Equal(new[] { 0, 3, 0 }, groups.Groups.OrderBy(g => g.Index).Select(g => g.Students.Count()));
            // Deselect all takes back only the group's own students; the one in group 3 stays there.
            Obletro.Host.Frames.Step();
            // A student is moved to group 3 first, then SelectAll on group 2 acts as a deselect
            // and returns its two students to group 1.
            Do(app, "set StudentOption[6].toggle true", "call CreateGroupUI[1].SelectAll");
            Assert.Equal(new[] { 2, 0, 1 }, groups.Groups.OrderBy(g => g.Index).Select(g => g.Students.Count()));
            // Selecting all again takes all three, including the student in group 3.
            Do(app, "call CreateGroupUI[1].SelectAll");
            Assert.Equal(new[] { 0, 3, 0 }, groups.Groups.OrderBy(g => g.Index).Select(g => g.Students.Count()));

            // Each removal needs the confirm popup; the removed groups' students return to group
            // 1.
            Do(app, "call CreateGroupUI[1].RemoveGroup", "call ConfirmPopup.OnConfirm", "call CreateGroupUI[0].RemoveGroup", "call ConfirmPopup.OnConfirm");
            Assert.Equal(new[] { 3, 0 }, groups.Groups.OrderBy(g => g.Index).Select(g => g.Students.Count()));
            // The remaining group is renumbered to 2.
            Assert.Contains("groupTitle: \"Groep 2\"", app.Do("show CreateGroups"));
            Assert.Empty(app.Errors);
        }

        [Fact]
        public void LessonsStartOnlyWhenPreloadedReachTheHeadsetsAndShowTheStudentsSlide()
        {
            ContentServer.Start();
            // Logs in as a second client to create the lesson content that the app then finds.
            var server = new Server();
            // A copy of the server's seed video is uploaded as private, then a lesson using it,
            // then the lesson archive with a slide over that video.
            var video = server.Upload("content/video-file/", "video", "haven.mp4", server.SeedVideo(), ("title", "Haven"), ("visibility", "private"));
            var lesson = server.Post("content/video360/", new { title = "Havenles", video_files = new[] { video } });
            var slide = Guid.NewGuid();
            server.Upload($"content/video360/{lesson}/upload/", "files", "lesson.zip", LessonZip(slide, video));
            // The finally block deletes the uploaded lesson and video even when an assertion
            // fails.
            try
            {
                using var headsets = new Headsets(2);
                // Preloaded in an earlier session, but not its video.
                using var app = Start(() =>
                {
                    // Seeded before login so the app starts with the lesson marked as preloaded
                    // while its video is not.
                    UnityEngine.PlayerPrefs.SetString("loggedInUser", "1");
                    UnityEngine.PlayerPrefs.SetString("preloaded_lessons", $"[{lesson}]");
                }, 0, 1);
                Until(app, () => headsets.Printed("HEADSET-2: AssignStudent student=\"Hanna Bos\""), "paired");
                app.Do("call Navigation.GoToTab 5");
                Until(app, () => app.Do("show StartLessonsPage").Contains("nameText: \"Havenles\""), "preloaded lesson listed");
                app.Do("call StartLessonsPageGroup.PlayClicked");
                // Play is refused with an error popup because the lesson's video is not stored
                // locally.
                Until(app, () => app.Do("show ErrorPopup").Contains("Helaas kon deze les niet worden gestart"), "play refused");
                app.Do("call ErrorPopup.Close");

                // Back on the library (once its own cache sync is done), the teacher checks the lesson's video.
                var library = Resolve<LibraryController>(app);
                var cache = Resolve<TalviRen.Caching.CacheManager>(app);
                var synced = 0;
                // Counts each change of the cache to not busy, that is, each finished sync.
                cache.CachingStateChanged += busy => synced += busy ? 0 : 1;
                Until(app, () => library.TryGetLessonFile(lesson, out _) && !cache.CacheInProgress, "lesson preloaded");
                // Reset once the lesson is in place, so only the sync started by going to the
                // library tab counts.
                synced = 0;
                app.Do("call Navigation.GoToTab 0");
                Until(app, () => synced > 0, "library synchronized");
                // Turns on preloading for the lesson's video directly on its library item.
                UnityEngine.Object.FindObjectsOfType<LibraryContent>().First(c => c.ID == video).PreloadToggleChanged(true);
                Until(app, () => library.TryGetVideoFile(video, out _), "video preloaded");
                app.Do("call Navigation.GoToTab 5");
                app.RunUntil(() => false, 0.2f);
                // Each button with the line both headsets must print; after Pause the group panel
                // offers resume, and otherwise pause.
                foreach (var (button, printed) in new[] { ("Play", $"PlayLesson lesson={lesson} name=\"Havenles\""), ("Pause", "PauseLesson"), ("Resume", "ResumeLesson") })
                {
                    app.Do($"call StartLessonsPageGroup.{button}Clicked");
                    Until(app, () => headsets.Printed("HEADSET-1: " + printed) && headsets.Printed("HEADSET-2: " + printed), button);
                    Assert.Contains(button == "Pause" ? "resumeButton" : "pauseButton", app.Do("show StartLessonsPageGroup"));
                }
                Assert.Contains("currentLessonText: \"Havenles\"", app.Do("show StartLessonsPageGroup"));

                app.Do("call StartLessonsPageGroup.CurrentLessonClicked");
                // The stub reports that its second headset shows the slide with this id and name.
                headsets.Send($"slide 2 {slide} Kade");
                Until(app, () => app.Do("show GroupViewStudentListTable").Contains("slideText: \"Kade\""), "group view shows the slide");
                Assert.Contains("lessonText: \"Havenles\"", app.Do("show GroupViewStudentListTable"));
                // HEADSET-1 plays the lesson but has reported no slide: the view opens without a video.
                Assert.Equal("", app.Do("call GroupViewStudentListTableRow[0].RowClicked"));
                Assert.Contains("lessonViewStudentName: \"Anna Bakker\"", app.Do("show StartLessonsPage"));
                // A total time of 0 means no video was loaded.
                Assert.Equal(0, Resolve<VideoPlayerController>(app).TotalTime);
                app.Do("call StartLessonsPage.BackToGroupClicked");
                app.Do("call GroupViewStudentListTableRow[1].RowClicked");
                Assert.Contains("lessonViewStudentName: \"Hanna Bos\"", app.Do("show StartLessonsPage"));
                // The second student reported the slide, so that slide's background video loads.
                Until(app, () => Resolve<VideoPlayerController>(app).TotalTime > 0, "slide video loaded");

                app.Do("call StartLessonsPage.BackToOverviewClicked");
                app.Do("call StartLessonsPageGroup.StopClicked");
                Until(app, () => headsets.Printed("HEADSET-2: StopLesson"), "stopped");
                // After the stop, the group panel shows no active lesson.
                Assert.Contains("currentLessonText: \"Geen actieve les\"", app.Do("show StartLessonsPageGroup"));
                Assert.Empty(app.Errors);
            }
            finally
            {
                // The lesson is deleted before the video it uses.
                server.Delete($"content/video360/{lesson}/");
                server.Delete($"content/video-file/{video}/");
            }
        }

        /// <summary>
        /// Builds a lesson archive with lesson.json, holding one slide whose background is the
        /// given video, and editData.json listing that video.
        /// </summary>
        static byte[] LessonZip(Guid slide, long video)
        {
            var lesson = new { Name = "Havenles", Slides = new[] { new { Name = "Kade", Id = slide, Background = new { VideoId = video }, Hotspots = new object[0] } } };
            using var zip = new MemoryStream();
            // The archive is disposed before ToArray, since ZipArchive writes the zip's closing
            // records only on dispose.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
                foreach (var (name, json) in new[] { ("lesson.json", JsonConvert.SerializeObject(lesson)), ("editData.json", "{\"AddedVideos\":[" + video + "],\"AddedImages\":[]}") })
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                        writer.Write(json);
            return zip.ToArray();
        }

        /// <summary>The content server as another client of the app's account would use it (the lesson saved elsewhere).</summary>
        sealed class Server
        {
            /// <summary>
            /// Requests use paths relative to the content server's URL.
            /// </summary>
            readonly HttpClient http = new HttpClient { BaseAddress = new Uri(ContentServer.Url) };

            public Server()
            {
                // Logs in and sends the returned "access" value as a bearer token on every later
                // request.
                var token = Send(HttpMethod.Post, "login", Json(new { email = "viewer@showplayer.example", password = "PASSWORD_PLACEHOLDER" }))["access"];
                http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
            }

            static StringContent Json(object body) => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            JToken Send(HttpMethod method, string path, HttpContent content = null)
            {
                // Sends synchronously; EnsureSuccessStatusCode throws on any non-success status,
                // failing the test.
                var response = http.Send(new HttpRequestMessage(method, path) { Content = content });
                var text = response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
                // An empty body gives null, which suits Delete; a Post with an empty body would
                // then fail when its "id" is read.
                return text.Length > 0 ? JToken.Parse(text) : null;
            }

            public long Post(string path, object body) => (long)Send(HttpMethod.Post, path, Json(body))["id"];
            public void Delete(string path) => Send(HttpMethod.Delete, path);

            /// <summary>
            /// Reads video file 1's record and downloads the file at its "video" URL.
            /// </summary>
            public byte[] SeedVideo() => http.GetByteArrayAsync((string)Send(HttpMethod.Get, "content/video-file/1/")["video"]).Result;

            public long Upload(string path, string field, string file, byte[] data, params (string, string)[] fields)
            {
                var form = new MultipartFormDataContent { { new ByteArrayContent(data), field, file } };
                foreach (var (name, value) in fields)
                    form.Add(new StringContent(value), name);
                // A response without "id" gives 0 instead of throwing.
                return (long?)Send(HttpMethod.Post, path, form)["id"] ?? 0;
            }
        }
    }
}
