// The start (host): builds in code the scene that the project's code expects, as Unity loads it from the scene file.
using System;
using System.Linq;
using System.Reflection;
using Obletro.Api;
using Obletro.Creator;
using Obletro.Creator.Hotspots;
using Obletro.Creator.SelectContent;
using Obletro.Dashboard.AssignStudentsPage;
using Obletro.Dashboard.CreateGroups;
using Obletro.Dashboard.SelectStudent;
using Obletro.Dashboard.StartLessons;
using Obletro.DeviceCommunication;
using Obletro.HotspotVisualization;
using Obletro.Library;
using Obletro.Login;
using Obletro.TestScripts;
using Obletro.UI;
using Obletro.UI.DeviceList;
using Obletro.UI.Popup;
using Obletro.Utilities;
using Obletro.VideoPlayer;
using NetworkDiscoveryUnity;
using RenderHeads.Media.AVProVideo;
using TalviRen.Caching;
using TalviRen.VideoPlayer;
using TBE;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace Obletro.Host
{
    /// <summary>
    /// Build returns this: the scene root, the inactive prefab holder, the main menu that login
    /// reveals, and the SceneContext that Load runs.
    /// </summary>
    public sealed class Scene
    {
        public GameObject Root, Prefabs, MainMenu;
        public SceneContext Context;
    }

    public static class SceneBuilder
    {
        /// <summary>
        /// With DeclaredOnly each class in a hierarchy is searched alone, so walking BaseType
        /// reaches private fields declared on base classes.
        /// </summary>
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Fill stops climbing at the first base class from another assembly, so engine and library
        /// fields get no placeholders.
        /// </summary>
        static readonly Assembly Project = typeof(MainInstaller).Assembly;
        // Fields the code clones with Instantiate: in a scene file they point at prefabs, so their placeholders stay inactive.
        static readonly string[] Templates = { "ImageHotspotView", "slideHotspot", "simpleValue", "simpleRow", "studentOption" };
        // Left empty in the scene file: CacheManagerInjection hands the injected one in.
        static readonly string[] Empty = { "downloaderManager" };
        /// <summary>
        /// Set at the start of Build and used by Prefab and Child; Child treats it as UI, so its
        /// direct children get RectTransforms.
        /// </summary>
        static Transform prefabs;
        /// <summary>
        /// One 1×1 sprite, shared by every sprite placeholder.
        /// </summary>
        static Sprite blank;

        public static Scene Build()
        {
            var scene = new Scene { Root = new GameObject("Scene"), Prefabs = new GameObject("Prefabs") };
            scene.Root.SetActive(false);
            // Both holders start inactive, so nothing wakes while fields are wired; objects under
            // the prefab holder keep their own active flag on, so a copy made outside the holder
            // comes out active.
            scene.Prefabs.SetActive(false);
            prefabs = scene.Prefabs.transform;
            blank = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            var root = scene.Root.transform;

            // Services and the video player.
            var api = Add<ApiService>(root, "ApiService");
            var oAuth = Add<OAuthAuthorizer>(root, "OAuthAuthorizer");
            // The base comes from OBLETRO_API_URL when set; Uri resolution replaces the base's
            // last path segment unless it ends in '/', so the variable needs a trailing slash to
            // keep its whole path.
            Set(oAuth, "authorizationEndpoint", new Uri(new Uri(Environment.GetEnvironmentVariable("OBLETRO_API_URL") ?? "https://api.showplayer.example/"), "authorize/").ToString());
            Set(oAuth, "autoLoginUsingHardcodedCredentials", true);
            var player = Add<VideoPlayerController>(root, "VideoPlayer");
            var cameraRoot = Child(player.transform, "CameraRoot");
            var camera = Child(cameraRoot, "Camera").gameObject.AddComponent<Camera>();
            // The MainCamera tag is what Camera.main looks for.
            camera.tag = "MainCamera";
            Set(player, "cameraRoot", cameraRoot);
            Set(player, "camera", camera);
            var media = Add<UnityMediaPlayer>(player.transform, "UnityMediaPlayer");
            Add<TBEAudioPlayer>(media.transform, "TBEAudioPlayer").gameObject.AddComponent<SpatDecoderFile>();
            var spheres = Add<MediaSphereController>(media.transform, "MediaSphere");
            foreach (var name in new[] { "sphereRegularVideo", "sphereRegularImage", "sphereEAC_MonoVideo", "sphereEAC_StereoVideo", "sphere2d" })
            {
                // As in the example rig, each name is both the child's name and the controller
                // field that receives the renderer, and each sphere gets its own material.
                var sphere = Child(spheres.transform, name).gameObject.AddComponent<MeshFilter>().gameObject.AddComponent<MeshRenderer>();
                sphere.sharedMaterial = new Material(Shader.Find("AVProVideo/Unlit"));
                Set(spheres, name, sphere);
            }
            Add<ImageDownloader>(player.transform, "ImageDownloader");
            var hotspots = Add<HotspotViewContainer>(root, "HotspotViewContainer");

            // The canvas: a login screen, then the main menu that LoggedIn shows.
            var canvas = Add<Canvas>(root, "Canvas");
            // Adding a RectTransform replaces the canvas object's Transform; this must come before
            // any Child call under the canvas, since Child checks the parent's transform type.
            var canvasRect = canvas.gameObject.AddComponent<RectTransform>();
            canvasRect.anchorMin = canvasRect.anchorMax = Vector2.zero;
            canvasRect.sizeDelta = new Vector2(1920, 1080);
            // With the default centre pivot, a 1920×1080 rect placed at (960, 540) from the
            // bottom-left anchor spans 0 to 1920 by 0 to 1080.
            canvasRect.anchoredPosition = new Vector2(960, 540);
            Child(canvas.transform, "Login").gameObject.AddComponent<Button>();
            var menu = Child(canvas.transform, "MainMenu");
            scene.MainMenu = menu.gameObject;
            menu.gameObject.SetActive(false);
            // Only this listener reveals the menu, so commands reach the menu's pages through Find
            // only after a login has fired LoggedIn.
            oAuth.LoggedIn.AddListener(_ => menu.gameObject.SetActive(true));
            var navigation = Add<Navigation>(menu, "Navigation");
            Add<UserNameText>(menu, "UserNameText");
            Add<Obletro.UI.Version>(menu, "Version");
            Add<ClearButton>(menu, "ClearButton");
            // The array order fixes the indexes used below (1 Students, 2 Creator, 3 Hotspots, 5
            // StartLessons) and the order of the navigation tabs.
            var pages = new[]
            {
                Page(menu, "Library", typeof(LibraryUI)),
                Page(menu, "Students", typeof(StudentListTable), typeof(StudentsList), typeof(DiscoveredDevicesList)),
                Page(menu, "Creator", typeof(CreatorUI)),
                Page(menu, "Hotspots", typeof(HotspotEditUI)),
                Page(menu, "Groups", typeof(CreateGroups)),
                Page(menu, "StartLessons", typeof(StartLessonsPage)),
            };
            var collapse = Add<CollapseTabContainer>(pages[2].transform, "CollapseTabContainer");
            var sections = new Component[]
            {
                Add<SelectedContentContainer>(collapse.transform, "Videos"), Add<SelectedPictureContainer>(collapse.transform, "Pictures"),
                Add<OverviewSlidesUI>(collapse.transform, "Slides"),
            };
            // containers and headers are parallel arrays: header i belongs to section i and is
            // named after it, e.g. VideosHeader.
            Set(collapse, "containers", sections.Select(s => (RectTransform)s.transform).ToArray());
            Set(collapse, "headers", sections.Select(s => Add<CollapseHeader>(collapse.transform, s.name + "Header")).ToArray());
            // Tab is a private nested type, so its instances come from Activator with nonPublic
            // true, and Array.CreateInstance gives an array of that exact type for the field.
            var tabType = typeof(Navigation).GetNestedType("Tab", BindingFlags.NonPublic);
            var tabs = Array.CreateInstance(tabType, pages.Length);
            for (var i = 0; i < pages.Length; i++)
            {
                var tab = Activator.CreateInstance(tabType, true);
                Set(tab, "tabButton", Add<Button>(navigation.transform, pages[i].name + "Tab"));
                Set(tab, "page", pages[i]);
                // An empty array rather than null for the extra objects.
                Set(tab, "extraGameObjects", new GameObject[0]);
                tabs.SetValue(tab, i);
            }
            Set(navigation, "tabs", tabs);

            // The prefabs that MainInstaller's fields point at.
            var discovery = Prefab<NetworkDiscoveryService>("NetworkDiscovery");
            discovery.gameObject.AddComponent<NetworkDiscovery>();
            var downloader = Prefab<DownloaderManager>("Downloader");
            // Both downloaders are added to the same prefab object as the manager.
            Set(downloader, "unityDownloader", downloader.gameObject.AddComponent<UnityDownloader>());
            Set(downloader, "androidDownloader", downloader.gameObject.AddComponent<FetchDownloader>());
            var cache = Prefab<CacheManager>("CacheManager");
            cache.gameObject.AddComponent<CacheManagerInjection>();
            var upload = Prefab<UploadVideoUI>("UploadVideoUI");
            var installer = Add<MainInstaller>(root, "MainInstaller");
            // Each pair names a MainInstaller field; a name that matches no field throws
            // MissingFieldException here, during Build.
            foreach (var (field, value) in new (string, Component)[]
            {
                ("networkDiscoveryPrefab", discovery), ("apiService", api), ("videoPlayerController", player), ("hotspotViewContainer", hotspots),
                ("downloaderPrefab", downloader), ("cacheManagerPrefab", cache), ("oAuthAuthorizer", oAuth),
                ("errorPopupPrefab", Prefab<ErrorPopup>("ErrorPopup")), ("fullScreenLoadingPopup", Prefab<FullScreenLoadingPopup>("FullScreenLoadingPopup")),
                ("uploadProgressPopupPrefab", Prefab<UploadProgressPopup>("UploadProgressPopup")), ("confirmPopup", Prefab<ConfirmPopup>("ConfirmPopup")),
                ("selectMediaPopup", Prefab<SelectMediaPopup>("SelectMediaPopup")), ("addPicturePopupPrefab", Prefab<AddPicturePopup>("AddPicturePopup")),
                ("selectStudentsPopup", Prefab<SelectStudentsPopup>("SelectStudentsPopup")), ("createGroupUI", Prefab<CreateGroupUI>("CreateGroupUI")),
                ("uploadVideoUI", upload), ("editVideoPopup", Prefab<EditVideoPopup>("EditVideoPopup")), ("sharePopup", Prefab<SharePopup>("SharePopup")),
                ("addShareCodePopupPrefab", Prefab<AddShareCodePopup>("AddShareCodePopup")), ("canvas", canvas), ("navigation", navigation),
            })
                Set(installer, field, value);

            // Placeholders for every still-null reference, then what the scene file wires by hand.
            foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true).Concat(prefabs.GetComponentsInChildren<MonoBehaviour>(true)).ToArray())
                Fill(component, 0);
            // Runs after Fill, which created the title input as a placeholder, so the field is no
            // longer null here.
            Get<TMPro.TMP_InputField>(upload, "titleInput").characterLimit = 50;
            // The upload and edit popups' dropdowns list the projections and stereo packings in the order their handlers map them.
            foreach (var popup in new Component[] { upload, Get<EditVideoPopup>(installer, "editVideoPopup") })
            {
                Get<TMPro.TMP_Dropdown>(popup, "projectionDrowdown").AddOptions(new[] { "Equirectangular", "Equi-Angular Cubemap" }.ToList());
                Get<TMPro.TMP_Dropdown>(popup, "stereoPackingDropdown").AddOptions(new[] { "Mono", "Stereo boven/onder", "Stereo links/rechts" }.ToList());
            }
            // The path reads the list's simpleTable, then that table's simpleRow, which Fill put
            // under the prefab holder because simpleRow is a template name; a clicked row then has
            // a Button to receive the click.
            Get<SimpleRow>(pages[1].GetComponent<DiscoveredDevicesList>(), "simpleTable", "simpleRow").gameObject.AddComponent<Button>();
            // DeviceActions is added after the main Fill pass, so it is filled here itself; being
            // inside the row template, every row cloned from it carries it too.
            Fill(Add<DeviceActions>(Get<SimpleRow>(pages[1].GetComponent<StudentsList>(), "simpleTable", "simpleRow").transform, "DeviceActions"), 0);
            var startLessons = pages[5].GetComponent<StartLessonsPage>();
            // Fill left each placeholder directly under its owner; these moves nest the parts
            // under the view objects they belong to, so hiding a view also hides its parts.
            Get<Transform>(startLessons, "groupParent").SetParent(Get<GameObject>(startLessons, "groupOverview").transform, false);
            Get<Component>(startLessons, "groupViewTable").transform.SetParent(Get<GameObject>(startLessons, "groupView").transform, false);
            foreach (var field in new[] { "videoPlayerUI", "lessonViewStudentName" })
                Get<Component>(startLessons, field).transform.SetParent(Get<GameObject>(startLessons, "lessonView").transform, false);
            // Inactive objects and the prefab holder are included, so every VideoPlayerUI, whether
            // in the scene or inside a popup prefab, gets its own event area.
            foreach (var ui in root.GetComponentsInChildren<VideoPlayerUI>(true).Concat(prefabs.GetComponentsInChildren<VideoPlayerUI>(true)))
            {
                // The area's parent carries a RectTransform, so Child gives the area one too and
                // the cast below holds.
                var area = Add<VideoAreaEvents>(ui.transform, "VideoArea");
                var rect = (RectTransform)area.transform;
                rect.anchorMin = Vector2.zero;
                // Anchors from 0 to 1 with the default zero size delta stretch the area over its
                // whole parent.
                rect.anchorMax = Vector2.one;
                Set(ui, "videoRectTransform", rect);
                foreach (var e in new[] { "Down", "Move", "Up" })
                    Get<UnityEngine.Events.UnityEventBase>(area, "pointer" + e).AddPersistentListener(ui, "OnPointer" + e);
            }
            // Lesson editor: a slide card's video dropdown calls OnVideoSelected. The hotspot editor's editing container (hidden
            // for a slide without video) holds the player, the list and the details; it opens on the simple details, and the
            // advanced ones' pause/resume dropdown lists its three choices.
            var slideCard = Get<Component>(sections[2], "slidePrefab");
            Get<TMPro.TMP_Dropdown>(slideCard, "videoDropdown").onValueChanged.AddPersistentListener(slideCard, "OnVideoSelected");
            var hotspotEdit = pages[3].GetComponent<HotspotEditUI>();
            var (editor, details) = (Get<GameObject>(hotspotEdit, "editingContainer").transform, Get<Component>(hotspotEdit, "container").transform);
            foreach (var field in new[] { "videoPlayerUI", "hotspotContainer", "slideToggle", "container", "simpleHotspotDetails", "AdvancedHotspotDetails" })
                Get<Component>(hotspotEdit, field).transform.SetParent(field.EndsWith("Details") ? details : editor, false);
            var advanced = Get<Component>(hotspotEdit, "AdvancedHotspotDetails");
            advanced.gameObject.SetActive(false);
            Get<TMPro.TMP_Dropdown>(advanced, "pauseResumeDropdown").AddOptions(new[] { "Geen", "Pauzeer video", "Hervat video" }.ToList());

            // Load reads the context's installer and excluded lists when it calls Run.
            var context = Add<SceneContext>(root, "SceneContext");
            context.Installers.Add(installer);
            context.Excluded.Add(scene.Prefabs);
            scene.Context = context;
            return scene;
        }

        /// <summary>Runs the installer and activates the scene, as Unity does when the scene loads.</summary>
        public static Scene Load()
        {
            var scene = Build();
            // Run comes before activation, so whatever the installers set up is in place before
            // the scene's components wake.
            scene.Context.Run();
            scene.Root.SetActive(true);
            return scene;
        }

        static GameObject Page(Transform menu, string name, params Type[] components)
        {
            var page = Child(menu, name).gameObject;
            foreach (var type in components)
                page.AddComponent(type);
            return page;
        }

        /// <summary>
        /// Prefab placeholders sit directly under the inactive holder.
        /// </summary>
        static T Prefab<T>(string name) where T : Component => Add<T>(prefabs, name);

        static T Add<T>(Transform parent, string name) where T : Component => Child(parent, name).gameObject.AddComponent<T>();

        static Transform Child(Transform parent, string name)
        {
            // UI objects (under the canvas and in the prefabs) carry a RectTransform, as in Unity.
            var go = parent is RectTransform || parent == prefabs ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            // Passing false keeps the child's local position, rotation and scale instead of
            // preserving world values.
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        static FieldInfo Field(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.GetField(name, Fields) is FieldInfo f)
                    return f;
            // A name that no class in the chain declares throws, naming the type the search
            // started from.
            throw new MissingFieldException(type.Name, name);
        }

        static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);

        /// <summary>
        /// Follows a chain of field names, e.g. (list, "simpleTable", "simpleRow") reads
        /// list.simpleTable and then its simpleRow; the final cast throws when the value isn't a T.
        /// </summary>
        static T Get<T>(object target, params string[] path)
        {
            foreach (var field in path)
                target = Field(target.GetType(), field).GetValue(target);
            return (T)target;
        }

        /// <summary>Gives each still-null serialized reference of the project's component a blank placeholder (no art, no layout).</summary>
        static void Fill(MonoBehaviour component, int depth)
        {
            // A placeholder component is filled in turn, so a type whose fields lead back to
            // itself would recurse without end; past depth six the remaining fields stay null.
            if (depth > 6)
                return;
            for (var type = component.GetType(); type != null && type.Assembly == Project; type = type.BaseType)
                foreach (var field in type.GetFields(Fields))
                {
                    // Skips fields that aren't public or marked SerializeField, fields already
                    // holding a live object (Unity's != null, so a destroyed object counts as
                    // empty), and the names in Empty.
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || (field.GetValue(component) is Object o && o != null) || Empty.Contains(field.Name))
                        continue;
                    // Graphic is abstract, so a field of that type gets an Image.
                    var fieldType = field.FieldType == typeof(Graphic) ? typeof(Image) : field.FieldType;
                    if (fieldType == typeof(Sprite))
                        field.SetValue(component, blank);
                    else if (fieldType == typeof(GameObject))
                        field.SetValue(component, Child(component.transform, field.Name).gameObject);
                    else if (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract)
                    {
                        // The comparison ignores case, so both Prefab and prefab in a name match,
                        // e.g. errorPopupPrefab and slidePrefab.
                        var template = field.Name.Contains("refab", StringComparison.OrdinalIgnoreCase) || Templates.Contains(field.Name);
                        var child = Child(template ? prefabs : component.transform, field.Name).gameObject;
                        // A Transform field takes the child's own transform, since a second
                        // Transform can't be added to an object.
                        var value = fieldType == typeof(Transform) ? child.transform : child.AddComponent(fieldType);
                        field.SetValue(component, value);
                        // Only MonoBehaviour placeholders are filled further, one level deeper
                        // each time.
                        if (value is MonoBehaviour behaviour)
                            Fill(behaviour, depth + 1);
                    }
                }
        }
    }
}
