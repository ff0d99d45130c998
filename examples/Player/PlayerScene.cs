// The VR video player library's example: the scene a Unity project using the library would hold, then the host's frames and commands.
using System.Collections.Generic;
using System.Reflection;
using TalviRen.VideoPlayer;
using TBE;
using UnityEngine;
using UnityEngine.UI;

namespace Obletro.Examples.Player
{
    /// <summary>
    /// Main hands Build to the host as its scene loader, so each group argument is read only after
    /// the host has installed the engine loop, and the console commands then run against the
    /// finished rig.
    /// </summary>
    public static class PlayerScene
    {
        /// <summary>Arguments: the ExternalFolder groups as folder=key pairs (folders under persistentDataPath/VRVideos).</summary>
        public static void Main(string[] groups) => Host.Program.Run(() => Build(groups));

        /// <summary>The player rig, inactive, as the teacher app's scene holds it: VRVideoPlayer over UnityMediaPlayer (VideoPlayer,
        /// AudioSource, TBE decoder, five spheres) and ImageDownloader.</summary>
        public static VRVideoPlayer BuildRig()
        {
            // The root starts inactive, so no component on it wakes while its fields are still
            // being filled in by reflection below; Build activates it last.
            var root = new GameObject("VideoPlayer");
            root.SetActive(false);
            var player = root.AddComponent<VRVideoPlayer>();
            player.supportedVideoFormats = new[] { "mp4" };
            player.supportedImageFormats = new[] { "png", "jpg" };
            player.supportedAudioFormats = new[] { "tbe" };
            // Each component sits on its own named child, and Child gives that child a
            // RectTransform only when the parent already has one.
            var media = Child(root, "UnityMediaPlayer").AddComponent<UnityMediaPlayer>();
            // Set finds the field by name on the component's runtime type, so the string must
            // match a declared field exactly; a name that matches no field makes GetField return
            // null and the call throws.
            Set(media, "videoPlayer", Child(media.gameObject, "Video").AddComponent<UnityEngine.Video.VideoPlayer>());
            Set(media, "audioSource", Child(media.gameObject, "Audio").AddComponent<AudioSource>());
            // AddComponent returns the component, so .gameObject is needed to put the decoder on
            // the same object as the audio player.
            Child(media.gameObject, "TBEAudioPlayer").AddComponent<TBEAudioPlayer>().gameObject.AddComponent<SpatDecoderFile>();
            var spheres = Child(media.gameObject, "MediaSphere").AddComponent<MediaSphereController>();
            // Each name is used both as the child's name and as the controller field that receives
            // that child's renderer, so the five strings must match the controller's field names.
            foreach (var name in new[] { "sphereRegularVideo", "sphereRegularImage", "sphereEAC_MonoVideo", "sphereEAC_StereoVideo", "sphere2d" })
            {
                var sphere = Child(spheres.gameObject, name).AddComponent<MeshFilter>().gameObject.AddComponent<MeshRenderer>();
                // Each sphere gets its own Material instance, so a keyword or texture set on one
                // sphere's material doesn't reach the others.
                sphere.sharedMaterial = new Material(Shader.Find("AVProVideo/Unlit"));
                Set(spheres, name, sphere);
            }
            Child(root, "ImageDownloader").AddComponent<ImageDownloader>();
            return player;
        }

        /// <summary>The rig in ExternalFolder mode, a canvas with the fade screen, the log screen and the two save-file sample buttons,
        /// and the test switches.</summary>
        public static void Build(string[] groups)
        {
            // BuildRig returns the component on the still-inactive root, so the source mode and
            // data holder are in place before the player wakes.
            var player = BuildRig();
            player.videoSource = VRVideoPlayer.VideoSource.ExternalFolder;
            var data = ScriptableObject.CreateInstance<VideoDataHolder>();
            foreach (var pair in groups)
                data.pathData.Add(new DataHolder { name = pair.Split('=')[0], key = pair.Split('=')[1] });
            Set(player, "videoDataHolder", data);

            // Creating the canvas with a RectTransform makes Child give every UI object under it a
            // RectTransform too; like the player, it waits inactive until the end.
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            canvas.SetActive(false);
            var fade = Child(canvas, "FadeScreen").AddComponent<FadeScreen>();
            // The fade curve is a straight line from (0,0) to (1,1).
            Set(fade, "fadeCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
            // The fade's only canvas group sits on the fade screen object itself.
            Set(fade, "canvasGroups", new List<CanvasGroup> { fade.gameObject.AddComponent<CanvasGroup>() });
            Set(fade, "loadingImage", Child(fade.gameObject, "LoadingImage").AddComponent<Image>().gameObject);
            Child(Child(canvas, "LogScreen").AddComponent<LogScreen>().gameObject, "Text").AddComponent<Text>();
            Child(canvas, "SaveTextButton").AddComponent<CanvasSampleSaveFileText>();
            Child(canvas, "SaveImageButton").AddComponent<CanvasSampleSaveFileImage>();
            // This object is created active at the root, so its component wakes at once, before
            // the player and canvas are activated.
            new GameObject("TESTSCRIPT").AddComponent<TESTSCRIPT>();

            // The player is activated before the canvas, so its components wake first; both wake
            // within this call, before the host runs its first frame.
            player.gameObject.SetActive(true);
            canvas.SetActive(true);
        }

        static GameObject Child(GameObject parent, string name)
        {
            // Passing false to SetParent keeps the new object's local position, rotation and scale
            // instead of preserving world values.
            var go = parent.GetComponent<RectTransform>() != null ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// GetField looks only at the runtime type, so a private field declared on a base class is
        /// not found this way.
        /// </summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
