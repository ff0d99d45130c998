/*
 * Tests drive the example rig from PlayerEngineTest with generated MP4 and PNG fixtures. Files are
 * added to the player's repository by group, started by group and name, and checked after stepping
 * frames. At 1/60 s per frame, 30 frames are about half a second of playback, which is where the
 * 0.45–0.55 time ranges come from. Further checks cover sphere choice, shader keywords, seek and
 * stop state, and spatial audio decoder state. PlayerVideoRuleTests checks the same naming rules
 * without the engine: suffix to video type, suffix stripping, and repository lookups that miss.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RenderHeads.Media.AVProVideo;
using TalviRen.VideoPlayer;
using TBE;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Obletro.Examples.Player;

namespace Obletro.Tests
{
    [Collection("Engine")]
    public class PlayerVideoPlayerTests : PlayerEngineTest
    {
        [Fact]
        public void AddedVideoStartsByGroupAndName()
        {
            var rig = BuildPlayer();
            var file = Mp4("clip.mp4", 2);
            rig.Player.AddVideoFiles("Lesson", new[] { file });

            // A wrong name in the right group and a right name in a wrong group must both fail,
            // and neither may leave the player in a video.
            Assert.False(rig.Player.TryStartVideo("Lesson", "other") || rig.Player.TryStartVideo("Other", "clip") || rig.Player.IsInVideo);
            Assert.True(rig.Player.TryStartVideo("Lesson", "clip"));
            rig.Player.Resume();
            Frames(31);

            Assert.True(rig.Player.IsPlaying);
            // TotalTime 2 comes from the fixture's mvhd duration, 2000 at timescale 1000.
            Assert.Equal((file, 2f), (rig.Video.url, rig.Player.TotalTime));
            Assert.InRange(rig.Player.CurrentTime, 0.45f, 0.55f);

            // After the prebuilt clip, the same video is prepared again rather than rewinding the clip.
            Set(rig.Media, "UsePrebuildVideo", true);
            Set(rig.Media, "prebuildVideo", new VideoClip(Mp4("intro.mp4", 1)));
            rig.Media.SetContent(null);
            Frames(2);
            Assert.Equal(1f, rig.Player.TotalTime);
            Assert.True(rig.Player.TryStartVideo("Lesson", "clip"));
            Frames(2);
            Assert.Equal((file, 2f), (rig.Video.url, rig.Player.TotalTime));
        }

        [Fact]
        public void ExternalFolderListsEachFoldersVideosWithIconAndAudioAndLogsTheFolder()
        {
            var videos = Path.Combine(Application.persistentDataPath, "VRVideos");
            // The icon and .tbe audio share the video's base name in the same folder, which is how
            // they are paired with it.
            var (clip, icon, audio) = (Mp4(videos + "/Anatomy/heart.mp4", 1), Png(videos + "/Anatomy/heart_icon.png", 2, 2), Write(videos + "/Anatomy/heart.tbe", new byte[8]));

            // Each argument maps a folder name to a group key. "Empty" has no folder, so group E
            // exists but holds nothing.
            PlayerScene.Build(new[] { "Anatomy=A", "Empty=E" });
            Frames(1);
            var repository = VRVideoPlayer.Instance.videoContentRepository;

            Assert.True(repository.TryGet("A", out IEnumerable<VideoContent> found));
            var video = Assert.Single(found);
            Assert.Equal(("heart", clip, icon, audio), (video.Name, video.Path, video.IconPath, video.TBE_AudioPath));
            Assert.True(repository.TryGet("E", out found));
            Assert.Empty(found);
            Assert.Equal(videos, Object.FindObjectOfType<LogScreen>().GetComponentInChildren<Text>().text);

            // A new scene logs on its own log screen; without a content folder it logs that and lists nothing.
            EngineLoop.Reset();
            Directory.Delete(videos, true);
            PlayerScene.Build(new[] { "Anatomy=A" });
            Frames(1);
            Assert.Equal("not working", Object.FindObjectOfType<LogScreen>().GetComponentInChildren<Text>().text);
            Assert.True(VRVideoPlayer.Instance.videoContentRepository.TryGet("A", out found));
            Assert.Empty(found);
        }

        [Fact]
        public void StartVideoWithAClipPlaysItsFile()
        {
            var rig = BuildPlayer();
            var file = Mp4("clip_lr.mp4", 2);

            // With the "_lr" suffix, the clip is shown on the regular sphere.
            rig.Player.StartVideo(new VideoClip(file));
            rig.Player.Resume();
            Frames(2);

            Assert.True(rig.Player.IsPlaying);
            Assert.Equal((file, "sphereRegularVideo"), (rig.Video.url, rig.Shown.name));
        }

        [Fact]
        public void PauseResumeSeekStopAndHideScreens()
        {
            var rig = BuildPlayer();
            rig.Player.AddVideoFiles(new[] { Mp4("clip.mp4", 4) });
            rig.Player.TryStartVideo("clip");
            rig.Player.Resume();
            Frames(31);

            rig.Player.Pause();
            // 30 paused frames must not advance the time left at about 0.5 s.
            Frames(30);
            Assert.False(rig.Player.IsPlaying);
            Assert.InRange(rig.Player.CurrentTime, 0.45f, 0.55f);

            rig.Player.SeekTime(3);
            // The seek flag is set at once and clears within two frames. Time then lands exactly
            // on 3 and the player stays paused.
            Assert.True(rig.Player.VideoSeekActive);
            Frames(2);
            Assert.Equal((false, false, 3f), (rig.Player.VideoSeekActive, rig.Player.IsPlaying, rig.Player.CurrentTime));

            rig.Player.Resume();
            Frames(30);
            Assert.True(rig.Player.IsPlaying);
            // Half a second of playback after the seek: 3 + 0.5.
            Assert.InRange(rig.Player.CurrentTime, 3.45f, 3.55f);

            rig.Player.Stop();
            // Stop unprepares the video and zeroes the time but leaves the sphere visible; only
            // HideScreens removes it.
            Assert.Equal((false, false, 0f), (rig.Video.isPlaying, rig.Video.isPrepared, rig.Player.CurrentTime));
            Assert.NotNull(rig.Shown);
            rig.Player.HideScreens();
            Assert.Null(rig.Shown);
        }

        [Fact]
        public void SphereFollowsTheNameSuffixAndStillImagesLoadThroughImageDownloader()
        {
            var rig = BuildPlayer();
            var file = Mp4("clip.mp4", 1);
            // Each row pairs a name suffix with the sphere object that must be shown and its
            // material's shader keywords.
            foreach (var (name, sphere, keyword) in new[]
            {
                ("a_eac", "sphereEAC_MonoVideo", "MONOSCOPIC"), ("a_eac_tb", "sphereEAC_StereoVideo", "STEREO_LEFT_RIGHT"),
                ("a_lr", "sphereRegularVideo", "STEREO_LEFT_RIGHT"), ("a_tb", "sphereRegularVideo", "STEREO_TOP_BOTTOM"),
                ("a_2d", "sphere2d", "MONOSCOPIC"), ("a", "sphereRegularVideo", "MONOSCOPIC"),
            })
            {
                rig.Player.StartVideo(new VideoContent { Path = file, Name = name });
                // No frame is stepped, so the sphere switch happens inside StartVideo. The name is
                // part of the tuple so a failure shows which row broke.
                Assert.Equal((name, sphere, keyword), (name, rig.Shown.name, string.Join(",", rig.Shown.sharedMaterial.shaderKeywords)));
            }

            new GameObject("SecondDownloader").AddComponent<ImageDownloader>();
            Frames(1);
            // Unlike a video, the image's 8×4 texture is already on the sphere without stepping a
            // frame after StartVideo. This holds even with a second ImageDownloader in the scene.
            rig.Player.StartVideo(new VideoContent { Path = Png("pic.png", 8, 4), Name = "pic_tb", Type = ContentType.Image });

            var shown = rig.Shown;
            Assert.Equal(("sphereRegularImage", "STEREO_TOP_BOTTOM"), (shown.name, string.Join(",", shown.sharedMaterial.shaderKeywords)));
            Assert.Equal((8, 4), (shown.sharedMaterial.mainTexture.width, shown.sharedMaterial.mainTexture.height));
            Assert.Same(shown, rig.Spheres.GetComponent<ApplyToMesh>().MeshRenderer);

            // A 2D portrait keeps its long side, the height, at 1920.
            rig.Player.StartVideo(new VideoContent { Path = Mp4("tall_2d.mp4", 1, 2000, 2500), Name = "tall_2d" });
            Frames(1);
            Assert.Equal(("sphere2d", new Vector3(15.36f, 1, 19.2f)), (rig.Shown.name, rig.Shown.transform.localScale));
        }

        [Fact]
        public void SpatialAudioHoldsPlayUntilTheDecoderIsReadyAndFollowsPauseAndStop()
        {
            var rig = BuildPlayer();
            var clip = Mp4("talk.mp4", 3);
            // A .tbe file with the video's base name becomes its spatial audio track.
            var audio = Write("talk.tbe", new byte[8]);
            rig.Player.AddVideoFiles("Lesson", new[] { clip });

            rig.Player.TryStartVideo("Lesson", "talk");
            rig.Player.Resume();
            Frames(1);
            // After one frame the video is prepared but muted and held. Once the decoder is ready
            // it plays, and the decoder's elapsed time stays within 20 ms of the video's.
            Assert.True(rig.Video.isPrepared && rig.Video.GetTargetAudioSource(0).mute);
            Assert.False(rig.Video.isPlaying);
            Frames(30);
            Assert.True(rig.Video.isPlaying);
            Assert.Equal((PlayState.PLAYING, audio), (rig.Decoder.getPlayState(), rig.Decoder.file));
            Assert.Equal(rig.Media.ProgressInMs, rig.Decoder.getElapsedTimeInMs(), 20f);

            rig.Player.Pause();
            Assert.Equal(PlayState.PAUSED, rig.Decoder.getPlayState());
            rig.Player.Stop();
            // Stop puts the decoder back to INVALID with no file.
            Assert.Equal((PlayState.INVALID, ""), (rig.Decoder.getPlayState(), rig.Decoder.file));
        }

        [Fact]
        public void LoopAndHeadsetMountOptionsInPlayerPrefs()
        {
            var rig = BuildPlayer();
            // The 0.5 s clip ends within 40 frames. Without looping, it raises one pause event,
            // loads once, and holds its time at the end.
            rig.Player.AddVideoFiles(new[] { Mp4("clip.mp4", 0.5) });
            var (pauses, loads) = (0, 0);
            rig.Media.Paused += (s, e) => pauses++;
            rig.Media.FinishedLoading += (s, e) => loads++;
            rig.Player.TryStartVideo("clip");
            rig.Player.Resume();
            Frames(40);
            Assert.Equal((1, 1, 0.5f), (pauses, loads, rig.Player.CurrentTime));

            PlayerPrefs.SetInt(PlaybackOptions.Loop.Value, 1);
            rig.Player.Resume();
            Frames(40);
            // With Loop set, playing past the end reloads the clip (second load) without another
            // pause, and time restarts below 0.5.
            Assert.Equal((1, 2, true), (pauses, loads, rig.Player.IsPlaying && rig.Player.CurrentTime < 0.5f));

            PlayerPrefs.SetInt(PlaybackOptions.HeadsetMount.Value, 1);
            rig.Player.Resume();
            Frames(10);
            // The private headset handler is invoked directly. Unmounting stops playback and
            // zeroes the time; mounting resumes it.
            var mounted = typeof(UnityMediaPlayer).GetMethod("OnHeadsetMounted", BindingFlags.Instance | BindingFlags.NonPublic);
            mounted.Invoke(rig.Media, new object[] { false });
            Assert.Equal((false, 0f), (rig.Player.IsPlaying, rig.Player.CurrentTime));
            mounted.Invoke(rig.Media, new object[] { true });
            Assert.True(rig.Player.IsPlaying);
        }

        [Fact]
        public void TestScriptSwitchesDriveThePlayerAndResetThemselves()
        {
            var rig = BuildPlayer();
            rig.Player.AddVideoFiles("Test", new[] { Mp4("test.mp4", 2) });
            // The component reads public bool switches. Each one is acted on within a few frames
            // and reset to false, which the final assert checks.
            var switches = new GameObject("TESTSCRIPT").AddComponent<TESTSCRIPT>();
            Frames(1);

            switches.start = true;
            Frames(1);
            Assert.True(rig.Player.IsInVideo);
            switches.play = true;
            Frames(3);
            Assert.True(rig.Player.IsPlaying);
            switches.pause = true;
            Frames(1);
            Assert.False(rig.Player.IsPlaying);
            switches.stop = true;
            Frames(1);
            Assert.False(rig.Video.isPrepared);
            switches.hide = true;
            Frames(1);
            Assert.Null(rig.Shown);
            Assert.False(switches.start || switches.play || switches.pause || switches.stop || switches.hide);
        }
    }

    /// <summary>
    /// Pure rule checks that create no GameObjects and step no frames.
    /// </summary>
    public class PlayerVideoRuleTests
    {
        [Theory]
        [InlineData("v_EAC", VideoType.eac)]
        [InlineData("v_eac_tb", VideoType.eac_stereo)]
        [InlineData("v_eac_lr", VideoType.eac_stereo)]
        [InlineData("v_EacStereo", VideoType.eac_stereo)]
        [InlineData("v_lr", VideoType.stereo_lr)]
        [InlineData("v_TB", VideoType.stereo_tb)]
        [InlineData("v_2d", VideoType.regular_2d)]
        [InlineData("v", VideoType.mono)]
        public void FirstSuffixMatchInThePlayersOrderGivesTheType(string name, VideoType expected)
        {
            var content = new VideoContent { Name = name };
            // The indexer is true when the name ends in that type's suffix, and the first match in
            // this order wins. mono is last and serves as the fallback for names such as "v".
            var order = new[] { VideoType.eac, VideoType.eac_stereo, VideoType.stereo_lr, VideoType.stereo_tb, VideoType.regular_2d, VideoType.mono };

            Assert.Equal(expected, order.First(t => content[t]));
        }

        /// <summary>
        /// "v_eac_tb" matches both eac_stereo and stereo_tb, so checking stereo_tb first would
        /// misclassify it.
        /// </summary>
        [Fact]
        public void EacTbAlsoEndsInTbSoEacStereoMustBeTestedFirst() =>
            Assert.True(new VideoContent { Name = "v_eac_tb" }[VideoType.eac_stereo] && new VideoContent { Name = "v_eac_tb" }[VideoType.stereo_tb]);

        [Fact]
        public void RemoveSuffixStripsOneSuffix()
        {
            // One compound suffix is removed regardless of case. In "clip_tb_2d" only the trailing
            // "_2d" goes, and a name without a suffix is unchanged.
            Assert.Equal("clip", StringUtilities.RemoveSuffix("clip_Eac_Tb", StringUtilities.ContentSuffixes));
            Assert.Equal("clip_tb", StringUtilities.RemoveSuffix("clip_tb_2d", StringUtilities.ContentSuffixes));
            Assert.Equal("clip", StringUtilities.RemoveSuffix("clip", StringUtilities.ContentSuffixes));
        }

        [Fact]
        public void RepositoryMissesGiveEmptyResults()
        {
            var repository = new VideoContentRepository(new[] { "mp4" }, null, null);
            repository.AddVideoFiles("Lesson", new[] { "/videos/clip.mp4" });

            // Misses still assign the out values: an empty sequence for a group, null for a single
            // video.
            Assert.False(repository.TryGet("Other", out IEnumerable<VideoContent> videos));
            Assert.Empty(videos);
            Assert.False(repository.TryGet("Other", "clip", out var video));
            Assert.Null(video);
            Assert.False(repository.TryGet("Lesson", "other", out video));
            Assert.Null(video);
        }
    }
}
