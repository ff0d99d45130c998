/*
 * Zenject installer that registers the app's services, scene objects and popup factories in one
 * container. Inspector references to scene objects are bound as fixed instances. Services built
 * from prefabs or plain classes are bound once, so every consumer injected with, say,
 * LibraryRepository shares one object. NonLazy bindings are built while the container starts; the
 * rest are built on first request. Popups and dialog UIs are not bound as objects: each gets a
 * factory whose Create call makes a new copy of its prefab and passes the given arguments to that
 * copy's injection.
 */
using Obletro.Api;
using Obletro.Creator;
using Obletro.Creator.SelectContent;
using Obletro.DeviceCommunication;
using Obletro.DeviceCommunication.ApplicationData;
using Obletro.Dashboard.CreateGroups;
using Obletro.Dashboard.SelectStudent;
using Obletro.Dashboard.StartLessons;
using Obletro.HotspotVisualization;
using Obletro.Library;
using Obletro.Login;
using Obletro.StudentDeviceManagement;
using Obletro.Thumbnails;
using Obletro.UI;
using Obletro.UI.Popup;
using Obletro.VideoPlayer;
using UnityEngine;
using Zenject;

public class MainInstaller : MonoInstaller
{
    [UnityEngine.SerializeField]
    private NetworkDiscoveryService networkDiscoveryPrefab;
    
    [UnityEngine.SerializeField]
    private ApiService apiService;

    [UnityEngine.SerializeField]
    private VideoPlayerController videoPlayerController;

    [UnityEngine.SerializeField]
    private HotspotViewContainer hotspotViewContainer;

    [UnityEngine.SerializeField]
    private DownloaderManager downloaderPrefab;

    [UnityEngine.SerializeField]
    private TalviRen.Caching.CacheManager cacheManagerPrefab;

    [UnityEngine.SerializeField]
    private OAuthAuthorizer oAuthAuthorizer;

    /// <summary>
    /// These popup prefabs are used only as templates, since the factories below clone them on each
    /// Create call.
    /// </summary>
    [Header("Popup prefabs")]
    [UnityEngine.SerializeField]
    private ErrorPopup errorPopupPrefab;

    [UnityEngine.SerializeField]
    private FullScreenLoadingPopup fullScreenLoadingPopup;

    [UnityEngine.SerializeField]
    private UploadProgressPopup uploadProgressPopupPrefab;

    [UnityEngine.SerializeField]
    private ConfirmPopup confirmPopup;

    [UnityEngine.SerializeField]
    private SelectMediaPopup selectMediaPopup;

    [UnityEngine.SerializeField]
    private AddPicturePopup addPicturePopupPrefab;

    [UnityEngine.SerializeField]
    private SelectStudentsPopup selectStudentsPopup;

    [UnityEngine.SerializeField]
    private CreateGroupUI createGroupUI;

    [UnityEngine.SerializeField]
    private UploadVideoUI uploadVideoUI;

    [UnityEngine.SerializeField]
    private EditVideoPopup editVideoPopup;

    [UnityEngine.SerializeField]
    private SharePopup sharePopup;

    [UnityEngine.SerializeField]
    private AddShareCodePopup addShareCodePopupPrefab;

    [Header("UI")]
    [UnityEngine.SerializeField]
    private Canvas canvas;

    [UnityEngine.SerializeField]
    private Navigation navigation;

    public override void InstallBindings()
    {
        // Without AsSingle or a prefab, the inspector-assigned object itself is injected wherever
        // Canvas, Navigation or OAuthAuthorizer is requested.
        Container.Bind<Canvas>().FromInstance(canvas);
        Container.Bind<Navigation>().FromInstance(navigation);
        Container.Bind<OAuthAuthorizer>().FromInstance(oAuthAuthorizer);

        // FromComponentInNewPrefab instantiates the prefab and injects the matching component from
        // it. AsSingle keeps that one copy, and NonLazy creates it during install, so it exists
        // before anything asks for it.
        Container.Bind<NetworkDiscoveryService>().FromComponentInNewPrefab(networkDiscoveryPrefab).AsSingle().NonLazy();
        Container.Bind<ApiService>().FromInstance(apiService).AsSingle().NonLazy();
        Container.Bind<DownloaderManager>().FromComponentInNewPrefab(downloaderPrefab).AsSingle().NonLazy();
        Container.Bind<TalviRen.Caching.CacheManager>().FromComponentInNewPrefab(cacheManagerPrefab).AsSingle().NonLazy();

        // BindInterfacesAndSelfTo also registers the class under each interface it implements, so
        // a request for such an interface gets this same instance.
        Container.BindInterfacesAndSelfTo<ClientsCommunicationService>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<ShareFilesService>().AsSingle().NonLazy();

        // These are plain classes bound AsSingle: each has one instance, built the first time
        // another binding or injected component needs it.
        Container.Bind<StudentDevicesRepository>().AsSingle();
        Container.Bind<LibraryRepository>().AsSingle();
        Container.BindInterfacesAndSelfTo<EditLessonService>().AsSingle();
        Container.BindInterfacesAndSelfTo<SaveLoadLessonService>().AsSingle();
        Container.BindInterfacesAndSelfTo<EditLessonRepository>().AsSingle();
        Container.Bind<GroupsRepository>().AsSingle();
        Container.Bind<ThumbnailsRepository>().AsSingle();

        Container.BindInterfacesAndSelfTo<StudentDevicesController>().AsSingle();
        Container.Bind<LibraryController>().AsSingle();
        Container.Bind<ClientCommandManager>().AsSingle();

        // These are scene objects from the inspector; VideoPlayerUI receives this exact
        // VideoPlayerController through its [Inject] field.
        Container.Bind<VideoPlayerController>().FromInstance(videoPlayerController).AsSingle();
        Container.Bind<HotspotViewContainer>().FromInstance(hotspotViewContainer).AsSingle();

        // The leading type arguments are the Create parameters. ErrorPopup.Factory.Create(string)
        // spawns a fresh ErrorPopup per call and injects the string into it. ConfirmPopup takes
        // two strings and an Action, and EditVideoPopup and SharePopup take a long.
        Container.BindFactory<string, ErrorPopup, ErrorPopup.Factory>().FromComponentInNewPrefab(errorPopupPrefab);
        Container.BindFactory<string, System.Action, FullScreenLoadingPopup, FullScreenLoadingPopup.Factory>().FromComponentInNewPrefab(fullScreenLoadingPopup);
        Container.BindFactory<string, string, System.Action, ConfirmPopup, ConfirmPopup.Factory>().FromComponentInNewPrefab(confirmPopup);
        Container.BindFactory<SelectMediaPopup, SelectMediaPopup.Factory>().FromComponentInNewPrefab(selectMediaPopup);
        Container.BindFactory<UploadProgressPopup, UploadProgressPopup.Factory>().FromComponentInNewPrefab(uploadProgressPopupPrefab);
        Container.BindFactory<string, AddPicturePopup, AddPicturePopup.Factory>().FromComponentInNewPrefab(addPicturePopupPrefab);
        Container.BindFactory<SelectStudentsPopup, SelectStudentsPopup.Factory>().FromComponentInNewPrefab(selectStudentsPopup);
        Container.BindFactory<Group, CreateGroupUI, CreateGroupUI.Factory>().FromComponentInNewPrefab(createGroupUI);
        Container.BindFactory<UploadVideoUI, UploadVideoUI.Factory>().FromComponentInNewPrefab(uploadVideoUI);
        Container.BindFactory<long, EditVideoPopup, EditVideoPopup.Factory>().FromComponentInNewPrefab(editVideoPopup);
        Container.BindFactory<long, SharePopup, SharePopup.Factory>().FromComponentInNewPrefab(sharePopup);
        Container.BindFactory<AddShareCodePopup, AddShareCodePopup.Factory>().FromComponentInNewPrefab(addShareCodePopupPrefab);
    }
}
