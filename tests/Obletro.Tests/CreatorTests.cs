/*
 * Drives the lesson and hotspot editors end to end through host commands on a CreatorSession: the
 * tests set UI fields, call handlers, wait for loading, then read the shown UI dumps and the
 * editing lesson. They cover the collapsing sections, naming and media selection, picture checks,
 * slide cards and their video choice, saving to the server and reopening a preloaded lesson for
 * editing, placing and editing hotspots against the video time, and the preview player. Most tests
 * end by requiring that the app logged no errors.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Obletro.Api;
using Obletro.Creator;
using Obletro.Creator.SlideOverview;
using Obletro.Host;
using Obletro.Lessons.Actions;
using Obletro.Lessons.Hotspots;
using Obletro.Lessons.Slides;
using Obletro.Library;
using Obletro.VideoPlayer;
using TalviRen.Caching;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Obletro.Tests.CreatorSession;

namespace Obletro.Tests;

// The lesson editor (tab 2) and hotspot editor (tab 3) jobs through the host's commands.
[Collection("Engine")]
public class CreatorTests
{
    /// <summary>
    /// Counts non-overlapping occurrences of part: "aXa" split on "a" gives three pieces, so 2.
    /// </summary>
    static int Count(string text, string part) => text.Split(part).Length - 1;

    [Fact]
    public void LessonJob()
    {
        using var s = new CreatorSession();
        s.Do("call Navigation.GoToTab 2");
        // Sections open one at a time: 800 less three 60 headers and 60 padding leaves 560.
        var container = (CollapseTabContainer)Commands.Find("CollapseTabContainer");
        var (headers, sections) = (F<CollapseHeader[]>(container, "headers"), F<RectTransform[]>(container, "containers"));
        ((RectTransform)container.transform).sizeDelta = new Vector2(400, 800);
        // With the container 800 high and each of the three headers 60 high, the open section gets
        // 800 − 180 − 60 = 560.
        Array.ForEach(headers, h => h.RectTransform.sizeDelta = new Vector2(400, 60));
        // Each pair is the section enabled and the index expected open: enabling 2 opens it,
        // enabling 2 again closes every section (−1 matches none), and enabling 1 opens 1.
        foreach (var (section, open) in new[] { (2, 2), (2, -1), (1, 1) })
        {
            // The wait lets the open and close animation finish before the sizes are read.
            s.Do("call CollapseTabContainer.EnableContainer " + section, "wait 1.5");
            // Only the open header shows its underline, and closed sections are 0 high.
            for (var i = 0; i < 3; i++)
                Assert.Equal((i == open, i == open ? 560d : 0d), (F<Image>(headers[i], "underlineImage").enabled, Math.Round(sections[i].sizeDelta.y)));
        }

        s.Do("set CreatorUI.nameInputField Iets", "call CreatorUI.CreateNewLesson");
        // After CreateNewLesson alone the name is unchanged, because the new lesson waits for the
        // confirm popup.
        Assert.Equal("Iets", s.Lesson.Name);
        s.Do("call ConfirmPopup.OnConfirm", "set CreatorUI.nameInputField ");
        // An emptied name field falls back to the default name.
        Assert.Contains("nameInputField: input \"Nieuwe les\"", s.Show("CreatorUI"));
        s.Do("set CreatorUI.nameInputField Havenles");
        Assert.Equal("Havenles", s.Lesson.Name);

        // The preloaded videos (forest, harbour): a check adds, an uncheck removes.
        s.Do("call CreatorUI.OpenMediaSelect");
        s.Wait(() => !s.Show("SelectMediaPopup").Contains("loadingContainer"), "media popup");
        // Both session videos are listed, each unchecked.
        Assert.Equal(2, Count(s.Show("SelectMediaPopup"), "toggle: [ ]"));
        // Row 1 is checked before row 0, and the selection keeps that order: harbour, then forest.
        s.Do("call LibraryContent[1].PreloadToggleChanged true", "call LibraryContent[0].PreloadToggleChanged true");
        Assert.Equal(new[] { s.Harbour, s.Forest }, s.Service.SelectedVideos);
        s.Do("call LibraryContent[0].PreloadToggleChanged false");
        Assert.Equal(new[] { s.Harbour }, s.Service.SelectedVideos);
        // Forest is checked again and so goes to the end: harbour, then forest.
        s.Do("call LibraryContent[0].PreloadToggleChanged true", "call SelectMediaPopup.Close");
        s.Wait(() => Count(s.Show("SelectedContentContainer"), "360 Video") == 2, "two video rows");

        // Removing a video asks first; its slides lose it.
        var slide = s.AddSlide("Kade");
        // Closing the confirm popup instead of confirming leaves both videos.
        s.Do("call AddedContentUI[0].OnClickDelete", "call ConfirmPopup.OnClose");
        Assert.Equal(2, s.Service.SelectedVideos.Count());
        s.Do("call AddedContentUI[0].OnClickDelete", "call ConfirmPopup.OnConfirm");
        // Row 0 is harbour, the slide's first video, so the slide loses its background with it and
        // forest remains.
        Assert.Equal((s.Forest, true), (s.Service.SelectedVideos.Single(), slide.Background == null));
        s.Wait(() => Count(s.Show("SelectedContentContainer"), "360 Video") == 1, "one video row");

        // Unreadable and too large pictures are refused; a name needs 4 characters.
        foreach (var (file, message) in new[] { (Write(Temp("tekst.png"), new byte[9]), "niet worden gelezen"), (Png(3000, 10), "maximaal van 2048X2048") })
            Assert.Contains(message, s.Dialog("call CreatorUI.OpenAddPicture", file) + s.Do("show ErrorPopup", "call ErrorPopup.Close"));
        // A 640×480 PNG passes both checks and opens the add popup.
        s.Dialog("call CreatorUI.OpenAddPicture", Png(640, 480));
        // Zee has three characters, one too few, so the add button stays off.
        Assert.Contains("addButton: (not interactable)", s.Do("set AddPicturePopup.nameInput Zee", "show AddPicturePopup"));
        s.Do("set AddPicturePopup.nameInput Strand", "call AddPicturePopup.AddPicture");
        Assert.Contains("nameText: \"Strand\"\n    secondRowText: \"640X480\"", s.Show("SelectedPictureContainer"));
        // The service keeps this file for the picture; deleting the row must delete the file too.
        var copy = s.Service.SelectedPictures.Single().FileInfo;
        // AddedContentUI[1] is the picture's row here.
        s.Do("call AddedContentUI[1].OnClickDelete", "call ConfirmPopup.OnConfirm");
        Assert.Equal((0, false), (s.Service.SelectedPictures.Count(), File.Exists(copy.FullName)));
        Assert.Empty(s.App.Errors);
    }

    [Fact]
    public void SlidesJob()
    {
        using var s = new CreatorSession();
        s.Service.AddVideo(s.Harbour);
        s.Service.AddVideo(s.Forest);
        s.Do("call Navigation.GoToTab 2");
        s.Wait(() => Count(s.Show("SelectedContentContainer"), "360 Video") == 2, "video rows");
        s.Do("call OverviewSlidesUI.AddSlide", "call OverviewSlidesUI.AddSlide");
        // Both new slides start on dropdown index 1; below, index 2 is forest and index 0 is
        // refused.
        Assert.Equal(2, Count(s.Show("OverviewSlidesUI"), "videoDropdown: dropdown 1 "));

        // Hal (3 characters) and the 21-character name are both refused, so the default name
        // stays.
        s.Do("set OverviewSlideUI[1].nameInputField Hal", "set OverviewSlideUI[1].nameInputField Eenentwintig tekens!!");
        Assert.Equal("Nieuwe slide", s.Lesson.Slides[1].Name);
        // Bosrand is accepted, and setting the second slide as first swaps the order.
        s.Do("set OverviewSlideUI[1].nameInputField Bosrand", "call OverviewSlideUI[1].OnSetAsFirstSlide");
        Assert.Equal(new[] { "Bosrand", "Nieuwe slide" }, s.Lesson.Slides.Select(slide => slide.Name));
        Assert.Matches("(?s)Bosrand.*Nieuwe slide.*setAsFirstButton", s.Show("OverviewSlidesUI"));

        var first = s.Lesson.Slides[0];
        s.Do("set OverviewSlideUI[0].videoDropdown 2");
        // The chosen video is applied later, hence the wait; its projection and packing come from
        // the _eac_tb suffix of the forest title.
        s.Wait(() => first.Background.VideoId == s.Forest, "chosen video");
        Assert.Equal((Projection.Equiangular, StereoPacking.StereoTopBottom), (first.Background.Projection, first.Background.StereoPacking));
        // Choosing index 0 is undone: no card shows index 0 and the slide keeps forest.
        s.Do("set OverviewSlideUI[0].videoDropdown 0", "wait 0.1");
        Assert.Equal((false, s.Forest), (s.Show("OverviewSlidesUI").Contains("dropdown 0"), first.Background.VideoId));
        // Every card has replaced its default thumbnail with a loaded image.
        Assert.All(UnityEngine.Object.FindObjectsOfType<OverviewSlideUI>(), card => Assert.NotSame(F<Sprite>(card, "defaultThumbnail"), F<Image>(card, "image").sprite));

        // Removing the second card and confirming leaves one slide and one tile.
        s.Do("call OverviewSlideUI[1].OnClickRemove", "call ConfirmPopup.OnConfirm");
        Assert.Equal((first, 1), (s.Lesson.Slides.Single(), Count(s.Show("OverviewSlidesUI"), "slidePrefab")));

        // The forest video renamed in the library, so its details load again: quick changes meanwhile build each list once.
        void Rename() => s.Await(s.Get<LibraryController>().UpdateVideoAsync(s.Forest, "Bosrand_eac_tb", false));
        // With the media popup open and loaded, each rename below makes the lists load again while
        // the commands run.
        s.Do("call CreatorUI.OpenMediaSelect");
        s.Wait(() => !s.Show("SelectMediaPopup").Contains("loadingContainer"), "media popup");
        Rename();
        // Two slides are added while the rename reloads; 0.5 s later there must be exactly three
        // tiles, with none doubled.
        s.Do("call OverviewSlidesUI.AddSlide", "call OverviewSlidesUI.AddSlide");
        s.Wait(() => Count(s.Show("OverviewSlidesUI"), "slidePrefab") >= 3, "three slides");
        Assert.Equal(3, Count(s.Do("wait 0.5", "show OverviewSlidesUI"), "slidePrefab"));
        Rename();
        // Unchecking and rechecking forest during the second reload must end with exactly two
        // video rows.
        s.Do("call LibraryContent[1].PreloadToggleChanged false", "call LibraryContent[1].PreloadToggleChanged true");
        s.Wait(() => Count(s.Show("SelectedContentContainer"), "360 Video") >= 2, "two video rows");
        Assert.Equal(2, Count(s.Do("wait 0.5", "show SelectedContentContainer"), "360 Video"));
        Assert.Empty(s.App.Errors);
    }

    [Fact]
    public void SaveAndOpenForEditJobs()
    {
        using var s = new CreatorSession();
        // Saving an empty lesson shows the progress popup first, then the no-slides message once
        // the progress popup is gone.
        s.Do("call Navigation.GoToTab 2", "call CreatorUI.Save");
        Assert.NotEqual("", s.Show("UploadProgressPopup"));
        s.Wait(() => s.Show("ErrorPopup").Contains("minimaal 1 slide") && s.Show("UploadProgressPopup") == "", "no-slides message");

        // Saved: a new lesson with a zip of lesson.json, editData.json and media/.
        s.Do("call ErrorPopup.Close", "set CreatorUI.nameInputField Havenles");
        // Two videos, a picture and a slide showing harbour make the lesson valid.
        s.Service.AddVideo(s.Harbour);
        s.Service.AddVideo(s.Forest);
        s.Service.AddPicture("Strand", Png(64, 32));
        s.AddSlide("Kade");
        s.Do("call CreatorUI.Save");
        var repo = s.Get<EditLessonRepository>();
        // EditingLessonId becomes positive once the server has the new lesson.
        s.Wait(() => repo.EditingLessonId > 0 && s.Show("UploadProgressPopup") == "", "save");
        var (api, id, zip) = (s.Get<ApiService>(), repo.EditingLessonId, Temp("lesson.zip"));
        Assert.Equal("Havenles", s.Await(api.GetAllLessonsAsync(1)).Results.Single(l => l.Id == id).Title);
        s.Await(api.DownloadLessonAsync(id, zip));
        // The zip holds only the two JSON files and the picture under media/; the videos are not
        // packed.
        using (var archive = ZipFile.OpenRead(zip))
            Assert.Equal(new[] { "editData.json", "lesson.json", "media/" + s.Service.SelectedPictures.Single().FileName }, archive.Entries.Select(e => e.FullName).Order());

        // The library's edit button opens a preloaded lesson only.
        s.Do("call CreatorUI.CreateNewLesson", "call ConfirmPopup.OnConfirm", "call Navigation.GoToTab 0");
        // Looked up again on each call, because the library rows can be rebuilt; the result is −1
        // while the lesson is not listed.
        int Row() => Array.FindIndex(s.App.Scene.Root.GetComponentsInChildren<LibraryContent>(), c => c.ID == id);
        s.Wait(() => Row() >= 0 && s.Show("FullScreenLoadingPopup") == "", "lesson row");
        // Editing a lesson that is not preloaded shows an error saying it is not yet downloaded.
        Assert.Contains("nog niet gedownload", s.Do($"call LibraryContent[{Row()}].EditClicked", "show ErrorPopup", "call ErrorPopup.Close"));
        // Once it is preloaded and cached, the same button opens it.
        s.Do($"call LibraryContent[{Row()}].PreloadToggleChanged true");
        s.Wait(() => s.Get<LibraryController>().TryGetLessonFile(id, out _) && !s.Get<CacheManager>().CacheInProgress, "lesson preload");
        s.Do($"call LibraryContent[{Row()}].EditClicked");
        // The opened lesson comes up on tab 2 with both video rows, the slide and the picture.
        s.Wait(() => Count(s.Show("CreatorUI"), "360 Video") == 2 && s.Show("CreatorUI").Contains("\"Kade\""), "opened lesson on tab 2");
        Assert.Contains("nameText: \"Strand\"", s.Show("CreatorUI"));

        // Saving it replaces the lesson, keeping its preload mark.
        s.Do("set CreatorUI.nameInputField Havenles 2", "call CreatorUI.Save");
        // Saving an opened lesson creates a server lesson with a new id and removes the old one,
        // as checked below.
        s.Wait(() => repo.EditingLessonId != id && s.Show("UploadProgressPopup") == "", "save");
        var lessons = s.Await(api.GetAllLessonsAsync(1)).Results;
        Assert.Equal((false, "Havenles 2"), (lessons.Any(l => l.Id == id), lessons.Single(l => l.Id == repo.EditingLessonId).Title));
        // The preload mark moves to the new id.
        Assert.Contains(repo.EditingLessonId, PlayerPrefsPreloadSelector.GetPreloadedLessons());
        Assert.Empty(s.App.Errors);

        // The server refuses the new lesson (one of its videos deleted from the library): the saved one stays.
        s.Await(s.Get<LibraryController>().RemoveVideoAsync(s.Forest));
        // The last saved id, which must survive the refused save.
        var saved = repo.EditingLessonId;
        s.Do("call CreatorUI.Save");
        // The server answers 400, and the error popup shows it.
        s.Wait(() => s.Show("ErrorPopup").Contains("400") && s.Show("UploadProgressPopup") == "", "refused save");
        Assert.Contains(s.Await(api.GetAllLessonsAsync(1)).Results, l => l.Id == saved && l.Title == "Havenles 2");
    }

    [Fact]
    public void HotspotsJob()
    {
        using var s = new CreatorSession();
        s.Service.AddVideo(s.Harbour);
        var kade = s.AddSlide("Kade");
        // The second slide has its background cleared for the no-video case at the end.
        s.AddSlide("Leeg").Background = null;
        s.Do("call Navigation.GoToTab 3");
        Assert.Contains("slideDropdown: dropdown 0 [Kade | Leeg]", s.Show("HotspotEditUI"));
        // The player shows 30 s for the harbour video, the duration written in the generated mvhd.
        s.Wait(() => s.Show("VideoPlayerUI").Contains("slider 0/30"), "slide video");
        Assert.DoesNotContain("noVideoError", s.Show("HotspotEditUI"));

        // A click places and selects a hotspot at its direction (right edge: half the view) and time.
        var shown = s.Do("click VideoAreaEvents 1060 540", "show SimpleHotspotDetails");
        // The click on the right side of the view placed a hotspot at time 0, vertical 0 and
        // horizontal 46.
        var right = kade.Hotspots.Single();
        Assert.Equal((0f, 0d, 46d), (right.TimeStart, Math.Round(right.PositionY, 2), Math.Round(right.PositionX)));
        Assert.Contains("titleInput: input \"Nieuwe hotspot\"", shown);
        // After the seek to 4 s, a click at the centre gives a hotspot at 4 s with horizontal 0.
        s.Do("set VideoPlayerUI.slider 4");
        s.Wait(() => s.Show("VideoPlayerUI").Contains("\"00:04\""), "seek");
        s.Do("click VideoAreaEvents 960 540");
        var centre = kade.Hotspots.Last();
        Assert.Equal((4d, 0d), (Math.Round(centre.TimeStart, 1), Math.Round(centre.PositionX, 1)));

        // The list is sorted by start time.
        s.Do("call HotspotListItem[0].OnClickSelect", "set SimpleHotspotDetails.titleInput Boot", "set SimpleHotspotDetails.timeInput 0:06");
        // Moving Boot's start to 6 s puts it after the 4 s centre hotspot in the list.
        Assert.Matches("(?s)\"Nieuwe hotspot\".*\"Boot\"\n.*\"00:06\"", s.Show("HotspotListItem"));
        s.Do("set SimpleHotspotDetails.textInput Kijk", "set SimpleHotspotDetails.actionsDropdown 2");
        // Dropdown 2 points the hotspot at slide 1, Leeg; Boot is still the selected hotspot after
        // the re-sort, so these edits still reach right.
        Assert.Equal(("Kijk", s.Lesson.Slides[1].Id), (((TextHotspotVisual)right.Visual).Text, ((ChangeSlideAction)right.Action.Single()).SlideId));
        s.Do("set SimpleHotspotDetails.actionsDropdown 3", "set SimpleHotspotDetails.imageToggle true");
        // Dropdown 3 makes it a finish action, and the image toggle swaps the text visual for an
        // image.
        Assert.True(right.Action.Single() is FinishLessonAction && right.Visual is ImageHotspotVisual);
        s.Do("call SlideToggle.Toggle", "set AdvancedHotspotDetails.endTime 0:09", "set AdvancedHotspotDetails.pauseResumeDropdown 1", "set AdvancedHotspotDetails.autoActivated true");
        // The advanced details set the end to 9 s, add a pause action and make the hotspot trigger
        // by itself.
        Assert.Equal((9f, true, true), (right.TimeEnd, right.TriggerAutomatic, right.Action.OfType<PauseResumeAction>().Single().Pause));

        // Views follow the time: Boot 6 to 9 s, the centre one from 4 s.
        foreach (var (time, views) in new[] { (5, 1), (7, 2), (10, 1) })
        {
            // At 5 s only the centre hotspot shows, at 7 s both do, and at 10 s Boot has ended.
            s.Do("set VideoPlayerUI.slider " + time);
            s.Wait(() => Count(s.Show("HotspotViewContainer"), "Clone") == views, views + " views at " + time);
        }
        // Item 1 is Boot, second by start time; removing it leaves only the centre hotspot.
        Assert.Equal(1, Count(s.Do("call HotspotListItem[1].OnClickRemove", "show HotspotEditUI"), "hotspotItemPrefab"));
        Assert.Same(centre, kade.Hotspots.Single());
        // Choosing Leeg shows noVideoError and no editingContainer; newlines are replaced so that
        // the negative-lookahead pattern runs over the whole dump.
        Assert.Matches("^((?!editingContainer).)*noVideoError", s.Do("set HotspotEditUI.slideDropdown 1", "show HotspotEditUI").Replace("\n", " "));
        Assert.Empty(s.App.Errors);
    }

    [Fact]
    public void VideoPreviewJob()
    {
        using var s = new CreatorSession();
        s.Service.AddVideo(s.Harbour);
        var slide = s.AddSlide("Kade");
        s.Do("call Navigation.GoToTab 3");
        var player = (VideoPlayerController)Commands.Find("VideoPlayerController");
        s.Wait(() => s.Show("VideoPlayerUI").Contains("slider 0/30"), "slide video");
        s.Do("call VideoPlayerUI.TogglePlay");
        // Plays until past 1.2 s, then pauses.
        s.Wait(() => player.CurrentTime > 1.2f, "playing");
        s.Do("call VideoPlayerUI.TogglePlay");
        var paused = player.CurrentTime;
        // 0.3 s later the time still reads 00:01 and the player's time has not moved.
        Assert.Contains("timeText: \"00:01\"", s.Do("wait 0.3", "show VideoPlayerUI"));
        Assert.Equal((false, paused), (player.IsPlaying, player.CurrentTime));
        s.Do("set VideoPlayerUI.slider 25");
        // The seek is finished once the time text shows 00:25 and the player's seek flag has
        // cleared.
        s.Wait(() => s.Show("VideoPlayerUI").Contains("timeText: \"00:25\"") && !player.VideoSeekActive, "seek");
        Assert.Equal(25, player.CurrentTime, 1);
        s.Do("call VideoPlayerUI.ToggleAudio");
        Assert.False(player.AudioEnabled);

        // Dragging 100 px right, 40 down turns the view 50 degrees left, 20 up; no hotspot.
        s.Do("drag VideoAreaEvents 960 540 1060 500");
        // Euler angles lie in 0–360, so 310 is the camera root turned −50 degrees about y and 340
        // is the camera turned −20 degrees about x; unlike a click, the drag leaves no hotspot.
        Assert.Equal((310d, 340d, 0), (Math.Round(F<Transform>(player, "cameraRoot").eulerAngles.y), Math.Round(player.Camera.transform.eulerAngles.x), slide.Hotspots.Count));
    }
}
