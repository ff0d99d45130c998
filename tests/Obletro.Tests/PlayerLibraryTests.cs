/*
 * Each test builds a small GameObject setup, writes private serialized fields with Set while the
 * object is inactive, then activates it and steps frames. Fade tests sample the canvas group's
 * alpha once per frame until the fade's callback fires, then compare the samples with the curve.
 * The save-button test supplies dialog answers through redirected console input. The downloader
 * test relies on Unity's destroyed-object equality to see a removed component.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalviRen.VideoPlayer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Obletro.Tests
{
    /// <summary>FadeScreen, the file-saving sample buttons, the Android-only downloader and ReverseNormals.</summary>
    [Collection("Engine")]
    public class PlayerLibraryTests : PlayerEngineTest
    {
        /// <summary>
        /// The object stays inactive until curve, group list and loading image are set. The initial
        /// alpha applied on activation therefore already comes from the curve.
        /// </summary>
        static FadeScreen Fade(AnimationCurve curve, out CanvasGroup group, out GameObject loading)
        {
            var go = new GameObject("FadeCanvas");
            go.SetActive(false);
            var fade = go.AddComponent<FadeScreen>();
            group = go.AddComponent<CanvasGroup>();
            loading = Child(go, "Loading");
            Set(fade, "fadeCurve", curve);
            Set(fade, "canvasGroups", new List<CanvasGroup> { group });
            Set(fade, "loadingImage", loading);
            go.SetActive(true);
            return fade;
        }

        /// <summary>
        /// Records the alpha after each frame until the callback sets done; the sample from the
        /// completing frame is included. The 100-frame cap stops the loop if the callback never
        /// fires.
        /// </summary>
        static List<float> Run(CanvasGroup group, Action<FadeScreen.FadeCallback> fade)
        {
            var done = false;
            var alphas = new List<float>();
            fade(() => done = true);
            while (!done && alphas.Count < 100)
            {
                EngineLoop.RunFrame();
                alphas.Add(group.alpha);
            }
            return alphas;
        }

        [Fact]
        public void FadeOutAndFadeInFollowTheCurveAndEndExactlyAtItsEnds()
        {
            // The curve runs from 0.2 at time 0 to 0.9 at 0.5 s. At 1/60 s per frame that is about
            // 30 frames, hence the 29–32 range below.
            var fade = Fade(new AnimationCurve(new Keyframe(0, 0.2f), new Keyframe(0.5f, 0.9f)), out var group, out _);
            Assert.Equal(0.2f, group.alpha);

            var alphas = Run(group, cb => fade.FadeOut(cb));
            Assert.InRange(alphas.Count, 29, 32);
            // Comparing with the sorted copy checks the alpha never goes down during a fade-out.
            Assert.Equal(alphas.OrderBy(a => a), alphas);
            Assert.Equal(0.9f, group.alpha);
            Assert.False(fade.IsFading);

            alphas = Run(group, cb => fade.FadeIn(cb));
            Assert.InRange(alphas.Count, 29, 32);
            Assert.Equal(alphas.OrderByDescending(a => a), alphas);
            Assert.Equal(0.2f, group.alpha);
            Assert.False(fade.IsFading);

            // Instance finds the scene's fade screen again once the cached one is destroyed.
            Assert.Same(fade, FadeScreen.Instance);
            UnityEngine.Object.DestroyImmediate(fade.gameObject);
            // After the cached screen is destroyed, a new fade screen built afterwards must be
            // what Instance returns.
            var next = Fade(AnimationCurve.Linear(0, 0, 1, 1), out _, out _);
            Assert.Same(next, FadeScreen.Instance);
        }

        [Fact]
        public void FullFadeHoldsAtBlackUntilTheMediaPlayerHasLoaded()
        {
            var rig = BuildPlayer();
            rig.Player.AddVideoFiles(new[] { Mp4("next.mp4", 2) });
            // This linear curve reaches 1 at 0.25 s, about 15 frames, so 40 frames is well past
            // the fade-out.
            var fade = Fade(AnimationCurve.Linear(0, 0, 0.25f, 1), out var group, out var loading);
            float? alphaAtCallback = null;

            // The callback records the alpha at the moment it fires. Expecting 1 means it runs
            // only after the screen is fully black. The fade then holds with the loading image
            // while the media player has nothing loaded.
            fade.FullFade(() => alphaAtCallback = group.alpha, rig.Media);
            Frames(40);
            Assert.Equal(1f, alphaAtCallback);
            Assert.Equal(1f, group.alpha);
            Assert.True(fade.IsFading && loading.activeSelf);

            // Starting the video lets the media player finish loading. 25 frames covers the
            // roughly 15-frame fade back in, after which the player's callback slot is cleared.
            rig.Player.TryStartVideo("next");
            Frames(25);
            Assert.Equal(0f, group.alpha);
            Assert.False(fade.IsFading || loading.activeSelf);
            Assert.Null(rig.Media.callback);

            // A new fade lets go of the wait object of the fade it replaces.
            fade.FullFade(null, rig.Media);
            Frames(5);
            fade.FadeIn(null);
            Assert.Null(rig.Media.callback);
            rig.Player.TryStartVideo("next");
            Frames(25);
            Assert.Equal(0f, group.alpha);
        }

        [Fact]
        public void SampleButtonsSaveTextAndARedPngWhereTheDialogSaysAndCancelWritesNothing()
        {
            var text = new GameObject("SaveText").AddComponent<CanvasSampleSaveFileText>().GetComponent<Button>();
            var image = new GameObject("SaveImage").AddComponent<CanvasSampleSaveFileImage>().GetComponent<Button>();
            // One frame lets the new components start before their buttons are clicked.
            Frames(1);
            var (txt, png) = (Path.Combine(Dir, "sample.txt"), Path.Combine(Dir, "sample.png"));
            var input = Console.In;
            try
            {
                // Lines are read in click order. The first two clicks get empty lines, treated as
                // cancel, so nothing is written. The next two get the text and image paths.
                Console.SetIn(new StringReader("\n\n" + txt + "\n" + png + "\n"));
                text.onClick.Invoke();
                image.onClick.Invoke();
                Assert.Empty(Directory.GetFiles(Dir));
                text.onClick.Invoke();
                image.onClick.Invoke();
            }
            finally
            {
                Console.SetIn(input);
            }

            Assert.Equal("Example text created by StandaloneFileBrowser", File.ReadAllText(txt));
            var saved = new Texture2D(1, 1);
            Assert.True(saved.LoadImage(File.ReadAllBytes(png)));
            var pixel = saved.GetPixel(99, 0);
            // The saved image is 100×100 and its right-most pixel in row 0 is opaque red.
            Assert.Equal((100, 100, 1f, 0f, 0f, 1f), (saved.width, saved.height, pixel.r, pixel.g, pixel.b, pixel.a));
        }

        [Fact]
        public void OffAndroidTheJavaBackedPartsThrowAndTheManagerUsesTheUnityDownloader()
        {
            // Off Android, the Java-backed helper and the removable-storage query throw instead of
            // returning.
            Assert.ThrowsAny<Exception>(() => new FetchHelper());
            Assert.ThrowsAny<Exception>(() => AndroidStorageUtility.RemovableExternalDirectories);
            var go = new GameObject("Downloader");
            go.SetActive(false);
            var manager = go.AddComponent<DownloaderManager>();
            var unity = go.AddComponent<UnityDownloader>();
            var android = go.AddComponent<FetchDownloader>();
            Set(manager, "unityDownloader", unity);
            Set(manager, "androidDownloader", android);

            go.SetActive(true);
            Frames(1);

            Assert.Same(unity, manager.Downloader);
            // Unity's overloaded == reports a destroyed component as null even though the C#
            // reference is not. That is why this uses Assert.True rather than Assert.Null.
            Assert.True(android == null);
            Assert.Null(go.GetComponent<FetchDownloader>());
        }

        [Fact]
        public void ReverseNormalsTurnsItsOwnCopyOfTheMeshInsideOut()
        {
            // One triangle with all normals up, set as the shared mesh so the test can check the
            // original is left unchanged.
            var shared = new Mesh { vertices = new Vector3[3], normals = Enumerable.Repeat(Vector3.up, 3).ToArray(), triangles = new[] { 0, 1, 2 } };
            var go = new GameObject("Sphere");
            go.AddComponent<MeshFilter>().sharedMesh = shared;
            go.AddComponent<ReverseNormals>();
            Frames(1);

            var mesh = go.GetComponent<MeshFilter>().sharedMesh;
            // Swapping the first two indices of each triangle (0,1,2 → 1,0,2) flips its winding.
            // The normals are negated, while the shared mesh keeps its original data.
            Assert.Equal(new[] { 1, 0, 2 }, mesh.triangles);
            Assert.All(mesh.normals, n => Assert.Equal(Vector3.down, n));
            Assert.Equal(new[] { 0, 1, 2 }, shared.triangles);
            Assert.Equal(Vector3.up, shared.normals[0]);
        }
    }
}
