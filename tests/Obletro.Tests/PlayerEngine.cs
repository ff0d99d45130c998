/*
 * Base for engine-driven player tests. Construction points UNITY_DATA_PATH at a new temporary
 * folder, installs and resets the engine loop, and hooks the log. Dispose undoes these steps in
 * reverse and asserts last, so the folder is deleted and the engine reset even when errors were
 * logged. Helpers step frames, write private fields by reflection, and add child objects. They
 * also write fixture files into the data folder: a minimal MP4 carrying only a duration and a
 * frame size, and PNG images.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TalviRen.VideoPlayer;
using TBE;
using UnityEngine;
using Xunit;
using Obletro.Examples.Player;

namespace Obletro.Tests
{
    /// <summary>A fresh data folder and a clean engine per test, frames of 1/60 s; an error or exception logged on the test thread fails the test.</summary>
    public abstract class PlayerEngineTest : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the folder exists before the
        /// environment variable points at it.
        /// </summary>
        protected readonly string Dir = Directory.CreateTempSubdirectory("player").FullName;
        readonly List<string> errors = new List<string>();
        /// <summary>
        /// Captured on the thread that constructs the test. Errors logged from other threads, such
        /// as background work, do not fail the test.
        /// </summary>
        readonly int thread = Environment.CurrentManagedThreadId;

        protected PlayerEngineTest()
        {
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Dir);
            EngineLoop.Install();
            EngineLoop.Reset();
            EngineLoop.FixedDeltaTime = 1 / 60f;
            Debug.LogReceived += OnLog;
        }

        void OnLog(LogType type, string text)
        {
            // Only Error and Exception entries count; warnings and plain logs are ignored.
            if ((type == LogType.Exception || type == LogType.Error) && Environment.CurrentManagedThreadId == thread) errors.Add(text);
        }

        public void Dispose()
        {
            Debug.LogReceived -= OnLog;
            EngineLoop.Reset();
            Directory.Delete(Dir, true);
            // Asserting after cleanup means a failing test still leaves no engine state or files
            // behind for the next test in the collection.
            Assert.Empty(errors);
        }

        protected static void Frames(int count)
        {
            for (var i = 0; i < count; i++) EngineLoop.RunFrame();
        }

        protected static void Set(object target, string field, object value)
        {
            // Walks from the runtime type up through its base types with DeclaredOnly, so private
            // fields declared on a base class are found too. If no type declares the field, t
            // becomes null past object and the loop throws NullReferenceException.
            for (var t = target.GetType(); ; t = t.BaseType)
                if (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                {
                    f.SetValue(target, value);
                    return;
                }
        }

        protected static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            // worldPositionStays false keeps the child's local position, rotation and scale at
            // their defaults under the parent.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>A tiny MP4: ftyp, then moov with mvhd (the duration) and a video trak (64x32 unless given).</summary>
        protected string Mp4(string name, double seconds, int width = 64, int height = 32)
        {
            // Big-endian, as the MP4 (ISO base media) box format stores integers.
            static byte[] U32(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
            // A box is a 4-byte size covering the whole box, a 4-byte type, then the payload. For
            // example, ftyp with "isom" and 4 zero bytes is 8 + 8 = 16 bytes.
            static byte[] Box(string type, params byte[][] parts) =>
                U32((uint)(8 + parts.Sum(p => p.Length))).Concat(Encoding.ASCII.GetBytes(type)).Concat(parts.SelectMany(p => p)).ToArray();
            // Version-0 mvhd layout: 12 zero bytes for version/flags and the two timestamps,
            // timescale 1000, then the duration in those units, so 2 s gives 2000. The 80 zero
            // bytes fill the remaining fixed fields.
            var mvhd = Box("mvhd", new byte[12], U32(1000), U32((uint)(seconds * 1000)), new byte[80]);
            // The 76 zero bytes cover the version-0 tkhd fields before width and height. Both are
            // 16.16 fixed point, hence the shift: 64 becomes 0x00400000.
            var tkhd = Box("tkhd", new byte[76], U32((uint)width << 16), U32((uint)height << 16));
            // The trak holds only tkhd and there is no media data, so the file carries metadata
            // only: a duration and a frame size.
            return Write(name, Box("ftyp", Encoding.ASCII.GetBytes("isom"), new byte[4]).Concat(Box("moov", mvhd, Box("trak", tkhd))).ToArray());
        }

        protected string Png(string name, int width, int height) => Write(name, new Texture2D(width, height).EncodeToPNG());

        protected string Write(string name, byte[] bytes)
        {
            // Path.Combine returns the second argument alone when it is rooted, so callers passing
            // an absolute name write outside Dir.
            var path = Path.Combine(Dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        protected sealed class Rig
        {
            public VRVideoPlayer Player;
            /// <summary>
            /// The Rig properties search the hierarchy on every access, so they reflect the current
            /// state after frames run.
            /// </summary>
            public UnityMediaPlayer Media => Player.GetComponentInChildren<UnityMediaPlayer>();
            public UnityEngine.Video.VideoPlayer Video => Player.GetComponentInChildren<UnityEngine.Video.VideoPlayer>();
            public SpatDecoderFile Decoder => Player.GetComponentInChildren<SpatDecoderFile>();
            public MediaSphereController Spheres => Player.GetComponentInChildren<MediaSphereController>();
            /// <summary>
            /// GetComponentsInChildren skips inactive objects. This is null when no sphere is
            /// showing and throws if more than one renderer is active.
            /// </summary>
            public MeshRenderer Shown => Spheres.GetComponentsInChildren<MeshRenderer>().SingleOrDefault();
        }

        /// <summary>The example's player rig, configured while inactive, then activated for one frame.</summary>
        protected static Rig BuildPlayer(Action<VRVideoPlayer> configure = null)
        {
            // Setting values before SetActive(true) puts them in place when the components'
            // activation callbacks run. The one frame after activation lets Start run before the
            // test continues.
            var rig = new Rig { Player = PlayerScene.BuildRig() };
            configure?.Invoke(rig.Player);
            rig.Player.gameObject.SetActive(true);
            Frames(1);
            return rig;
        }
    }
}
