/*
 * Checks the rules the lesson editor keeps: the order in which saving reports lesson, media and
 * file errors, how the advanced hotspot fields parse and normalise typed values, what the hotspot
 * editor does with visuals it cannot draw and with a removed slide, the round trip of video title
 * suffixes, and the refusal, on opening, of a picture name that climbs out of the lesson folder.
 * The save test runs an App with no scene and a service built by hand. The other tests drive a
 * logged-in CreatorSession through host commands and read the results back from the lesson model
 * and the shown UI dumps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Obletro.Api;
using Obletro.Creator;
using Obletro.Data.Api.Model;
using Obletro.Lessons.Actions;
using Obletro.Lessons.Hotspots;
using Obletro.Lessons.Slides;
using Obletro.Library;
using Obletro.Tests.Support;
using Obletro.Utilities;
using TalviRen.Caching;
using UnityEngine;
using Xunit;
using static Obletro.Tests.CreatorSession;

namespace Obletro.Tests;

// The rules the editor jobs rest on.
[Collection("Engine")]
public class CreatorRulesTests
{
    [Fact]
    public void TrySaveChecksTheLessonAndSortsFileErrors()
    {
        // No scene is loaded, and SaveLoadLessonService is built directly around a fresh
        // EditLessonRepository with its other three arguments null, so the checks below see only
        // what the test puts in the repository.
        using var app = new App(loadScene: false);
        var repo = new EditLessonRepository();
        var save = new SaveLoadLessonService(null, null, repo, null);
        // Each call runs a whole new save and blocks on its result, so the tuple below saves three
        // times against the same unchanged lesson; the callback ignores its argument.
        UploadLessonResult Save() => save.TrySave(_ => { }).Result;

        // An empty lesson fails first on the slide count.
        Assert.Equal(LessonError.NoSlides, Save().LessonError);
        var slide = new Slide { Name = "Kade", Id = Guid.NewGuid() };
        repo.EditingLesson.Slides.Add(slide);
        // No slide has the action's slide id, which is a new Guid. The save reports this as an
        // Action error even though the slide has no background yet, so the action check runs
        // before the video check.
        slide.Hotspots.Add(new Hotspot { Name = "Boot", Action = { new ChangeSlideAction { SlideId = Guid.NewGuid() } } });
        Assert.Equal((false, LessonError.Action, "De hotspot Boot in slide Kade verwijst naar een slide die niet (meer) bestaan."),
            (Save().Success, Save().LessonError, Save().Message));
        slide.Hotspots[0].Action[0] = new ChangeSlideAction { SlideId = slide.Id };
        // With the action pointing at the slide itself, the missing background is the next error.
        Assert.Equal((LessonError.Media, "Slide \"Kade\" heeft geen geldige video."), (Save().LessonError, Save().Message));
        slide.Background = new Media360 { VideoId = 7 };
        // A background naming video 7 still fails while 7 is not among the selected videos; adding
        // it makes the lesson valid.
        Assert.Equal(LessonError.Media, Save().LessonError);
        repo.SelectedVideos.Add(7);

        // Valid now: a failure while packing decides the error kind.
        var picture = Png(4, 4);
        repo.SelectedPictures.Add(new AddedPicture(Guid.NewGuid(), "Strand", picture));
        // Png wrote the picture into its own fresh temp folder, so deleting the file leaves that
        // folder empty and the non-recursive Directory.Delete below succeeds.
        File.Delete(picture);
        Assert.Equal(LessonError.File, Save().LessonError);
        Directory.Delete(Path.GetDirectoryName(picture));
        Assert.Equal(LessonError.DirectoryNotFound, Save().LessonError);
        repo.SelectedPictures.Clear();
        // A directory named lesson.zip in the temporary cache path blocks writing the zip there,
        // and the save reports this as UnauthorizedAccess.
        Directory.CreateDirectory(Path.Combine(Application.temporaryCachePath, "lesson.zip"));
        Assert.Equal(LessonError.UnauthorizedAccess, Save().LessonError);
    }

    // A hotspot at 125.4 s selected in the hotspot editor, advanced details shown.
    static Hotspot Selected(CreatorSession s)
    {
        s.Service.AddVideo(s.Harbour);
        // The fields show the 125.4 s start in whole seconds, as 02:05.
        var hotspot = s.Service.AddHotspot(s.AddSlide("Kade").Id, new Vector2(10, 5), 125.4f);
        s.Do("call Navigation.GoToTab 3", "call HotspotListItem.OnClickSelect", "call SlideToggle.Toggle");
        return hotspot;
    }

    /// <summary>
    /// Reads the quoted text of a field's input from the UI dump; a field that is not found gives
    /// an empty string, because a failed match has an empty group.
    /// </summary>
    static string Input(CreatorSession s, string field) => Regex.Match(s.Show("AdvancedHotspotDetails"), field + ": input \"([^\"]*)\"").Groups[1].Value;

    [Fact]
    public void HotspotFieldsParseTimesAndNormalisePlacement()
    {
        using var s = new CreatorSession();
        var h = Selected(s);
        Assert.Equal(("02:05", "00:00"), (Input(s, "timeInput"), Input(s, "endTime")));
        // Times: seconds or m:ss, shown as mm:ss, else reverted; placement values wrap, clamp or lose the sign.
        foreach (var (field, typed, stored) in new[] { ("timeInput", "90", 90f), ("timeInput", "2:05", 125), ("timeInput", "abc", 125), ("timeInput", "60:00", 125),
                     ("timeInput", "-5", 0), ("endTime", "75", 75), ("endTime", "1:5", 75), ("positionX", "400", 40), ("positionX", "-30", -30),
                     ("positionX", "oost", -30), ("positionY", "200", 90), ("positionY", "-10", -90), ("positionY", "45", -45), ("rotation", "-30", 30),
                     ("rotation", "400", 40), ("scale", "150", 1.5f), ("scale", "0", 0.01f), ("scale", "5000", 10) })
        {
            // Each row is typed into the field and the stored value is checked to four decimals.
            // All rows share one hotspot, so a rejected entry keeps the value from the row before:
            // "abc" and "60:00" keep 125, "1:5" keeps 75 and "oost" keeps -30.
            s.Do($"set AdvancedHotspotDetails.{field} {typed}");
            // The vertical rows fit stored = typed − 90, clamped to ±90: 45 gives −45, 200 gives
            // 110 and so 90, and −10 gives −100 and so −90. Rotation drops the sign (−30 to 30)
            // and wraps (400 to 40). Scale is a percentage kept between 0.01 and 10.
            Assert.Equal(stored, field switch
            {
                "timeInput" => h.TimeStart, "endTime" => h.TimeEnd, "positionX" => h.PositionX, "positionY" => h.PositionY, "rotation" => h.Rotation, _ => h.Scale,
            }, 4);
        }
        // The fields show the stored values again: 0 s as 00:00, 75 s as 01:15 and scale 10 as
        // 1000.
        Assert.Equal(("00:00", "01:15", "-30", "1000"), (Input(s, "timeInput"), Input(s, "endTime"), Input(s, "positionX"), Input(s, "scale")));
        // The top of the vertical range is shown again as 180, so committing the shown value keeps it.
        s.Do("set AdvancedHotspotDetails.positionY 180", "call HotspotListItem.OnClickSelect");
        // Selecting the hotspot again refills the fields from it, so Input reads the vertical
        // value as now displayed and types it back unchanged.
        s.Do("set AdvancedHotspotDetails.positionY " + Input(s, "positionY"));
        // 180 − 90 = 90 is the top of the range, and it is displayed as 180 again.
        Assert.Equal(("180", 90f), (Input(s, "positionY"), h.PositionY));
    }

    [Fact]
    public void HotspotEditorShowsWhatItCanDrawAndFallsBackToTheFirstSlide()
    {
        using var s = new CreatorSession();
        s.Service.AddVideo(s.Harbour);
        var kade = s.AddSlide("Kade");
        s.AddSlide("Hal");
        // An image hotspot with no image chosen yet and a composite one, which has no view.
        s.Service.AddHotspot(kade.Id, Vector2.zero, 0).Visual = new ImageHotspotVisual();
        s.Service.AddHotspot(kade.Id, Vector2.zero, 0).Visual = new CompositeHotspotVisual { HotspotVisuals = new List<IHotspotVisual>() };
        s.Do("call Navigation.GoToTab 3", "wait 0.1");
        // Only the image hotspot draws a view, and that view shows its no-image placeholder once.
        Assert.Single(Regex.Matches(s.Show("HotspotViewContainer"), "noImageObject"));
        // Removing the second item, the composite one, prints nothing and leaves one item.
        Assert.Equal("", s.Do("call HotspotListItem[1].OnClickRemove"));
        Assert.Single(Regex.Matches(s.Show("HotspotEditUI"), "hotspotItemPrefab"));

        // The second slide picked, then removed in the lesson editor: the hotspot editor shows the first.
        s.Do("set HotspotEditUI.slideDropdown 1", "call Navigation.GoToTab 2");
        s.Wait(() => s.Show("OverviewSlidesUI").Contains("Hal"), "slide tiles");
        // OverviewSlideUI[1] is Hal's tile, and removing it needs the confirm popup.
        s.Do("call OverviewSlideUI[1].OnClickRemove", "call ConfirmPopup.OnConfirm", "call Navigation.GoToTab 3");
        // Back on tab 3 the dropdown lists only Kade, selected at index 0, and the editing
        // container is shown.
        Assert.Matches("(?s)editingContainer.*slideDropdown: dropdown 0 \\[Kade\\]", s.Show("HotspotEditUI"));
        // Errors about the missing composite view are the only ones allowed; the check also passes
        // when none are logged.
        Assert.All(s.App.Errors, e => Assert.Contains("Composite is missing", e));
    }

    [Fact]
    public void VideoTitleSuffixesCarryProjectionAndStereoPacking()
    {
        // For every pair of projection and packing, the suffixed title must give back the
        // projection, rebuild the same title with the packing read from it, and strip back to the
        // base name.
        foreach (var projection in Enum.GetValues<Projection>())
            foreach (var title in Enum.GetValues<StereoPacking>().Select(packing => "Bos".AddSuffix(projection, packing)))
                Assert.Equal((projection, title, "Bos"), (title.GetProjection(), "Bos".AddSuffix(projection, title.GetStereoPacking()), title.RemoveSuffix()));
        // Projection 0 with packing 0 adds no suffix, while equiangular top-bottom adds _eac_tb,
        // the suffix the session's forest video carries.
        Assert.Equal(("Bos", "Bos_eac_tb"), ("Bos".AddSuffix(0, 0), "Bos".AddSuffix(Projection.Equiangular, StereoPacking.StereoTopBottom)));
    }

    [Fact]
    public void OpeningALessonRefusesAPictureNameThatLeavesItsFolder()
    {
        using var s = new CreatorSession();
        var api = s.Get<ApiService>();
        // The lesson is first created on the server with the harbour video, so there is a record
        // to upload the handmade zip to.
        var lesson = s.Await(api.CreateVideo360Async(new Video360CreateBody("Kwaad") { VideoFiles = new List<long> { s.Harbour } }));
        // "../inbraak/weg.png" is the same file from media/ and images/: only the folder check stops it.
        var root = Path.GetDirectoryName(Path.GetDirectoryName(Png(4, 4, "inbraak/weg.png")));
        Directory.CreateDirectory(Path.Combine(root, "media"));
        File.WriteAllText(Path.Combine(root, "lesson.json"), "{\"Name\":\"Kwaad\",\"Slides\":[]}");
        File.WriteAllText(Path.Combine(root, "editData.json"), "{\"AddedVideos\":[],\"AddedImages\":[{\"FileName\":\"../inbraak/weg.png\",\"Name\":\"Weg\"}]}");
        // Temp gives a separate fresh folder, so the zip is not written inside the folder being
        // zipped.
        var zip = Temp("kwaad.zip");
        ZipFile.CreateFromDirectory(root, zip);
        s.Await(api.UploadLessonAsync(lesson.Id, new FileInfo(zip), _ => { }));
        // The lesson must be marked preloaded and its file cached before TryOpenLesson can read
        // it.
        PlayerPrefsPreloadSelector.AddPreloadedLesson(lesson.Id);
        s.Get<LibraryController>().SynchronizeCache();
        s.Wait(() => s.Get<LibraryController>().TryGetLessonFile(lesson.Id, out _) && !s.Get<CacheManager>().CacheInProgress, "lesson preload");

        // Opening fails, logs the bad name and adds no picture to the editor.
        Assert.False(s.Get<SaveLoadLessonService>().TryOpenLesson(lesson.Id));
        Assert.Contains(s.App.Errors, e => e.Contains("Invalid picture file name in lesson data: ../inbraak/weg.png"));
        Assert.Empty(s.Service.SelectedPictures);
    }
}
