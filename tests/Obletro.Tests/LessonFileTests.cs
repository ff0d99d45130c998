/*
 * Checks that lessons survive a save and load through FileHelper. One test builds a lesson in
 * memory and writes it to a temp file. The lesson has one slide, a text hotspot with one action of
 * each of five kinds, and an image hotspot. Reading it back must give each visual and action as
 * its own class with its values. The other test writes the JSON by hand with an unknown visual
 * kind and expects that hotspot to load with no visual.
 */
using System;
using System.IO;
using System.Linq;
using Obletro.Lessons;
using Obletro.Lessons.Actions;
using Obletro.Lessons.Hotspots;
using Obletro.Lessons.Slides;
using Obletro.Utilities;
using Xunit;

namespace Obletro.Tests
{
    public class LessonFileTests
    {
        [Fact]
        public void SavedLessonLoadsBackWithTheSameClassesAndValues()
        {
            // Kept so the GUID the change-slide action points at can be compared after loading.
            var target = Guid.NewGuid();
            var lesson = new Lesson { Name = "Les", Description = "Omschrijving" };
            var slide = new Slide
            {
                Name = "Eerste", Id = Guid.NewGuid(),
                Background = new Media360 { VideoId = 7, Projection = Projection.Equiangular, StereoPacking = StereoPacking.StereoTopBottom },
            };
            // The Action initializer adds to the hotspot's own list, so the five actions keep this
            // order, which the index casts below rely on.
            slide.Hotspots.Add(new Hotspot
            {
                Name = "Tekst", Id = Guid.NewGuid(), Visual = new TextHotspotVisual { Text = "Hallo" }, TimeStart = 1.5f, TimeEnd = 4,
                PositionX = 10, PositionY = -5, Rotation = 45, Scale = 2, TriggerAutomatic = true,
                Action =
                {
                    new ChangeLessonAction { LeassonId = 3 }, new ChangeSlideAction { SlideId = target, Time = 2 },
                    new FinishLessonAction(), new PauseResumeAction { Pause = true }, new SeekInVideoAction { Time = 9 },
                },
            });
            slide.Hotspots.Add(new Hotspot { Name = "Beeld", Visual = new ImageHotspotVisual { Image = "media/a.png" } });
            lesson.Slides.Add(slide);
            // GetTempFileName already creates an empty file at this path; SaveLesson then writes
            // the lesson to it.
            var file = Path.GetTempFileName();

            FileHelper.SaveLesson(lesson, file);
            var loaded = FileHelper.LoadLesson(file);

            var s = Assert.Single(loaded.Slides);
            Assert.Equal((slide.Id, Projection.Equiangular, StereoPacking.StereoTopBottom, 7L),
                (s.Id, s.Background.Projection, s.Background.StereoPacking, s.Background.VideoId));
            var text = s.Hotspots[0];
            Assert.Equal("Hallo", Assert.IsType<TextHotspotVisual>(text.Visual).Text);
            Assert.Equal((1.5f, 4f, 10f, -5f, 45f, 2f, true), (text.TimeStart, text.TimeEnd, text.PositionX, text.PositionY, text.Rotation, text.Scale, text.TriggerAutomatic));
            // Comparing runtime types shows that each action comes back as its own class, not only
            // as the shared base type.
            Assert.Equal(new[] { typeof(ChangeLessonAction), typeof(ChangeSlideAction), typeof(FinishLessonAction), typeof(PauseResumeAction), typeof(SeekInVideoAction) },
                text.Action.Select(a => a.GetType()));
            Assert.Equal(3, ((ChangeLessonAction)text.Action[0]).LeassonId);
            Assert.Equal((target, 2f), (((ChangeSlideAction)text.Action[1]).SlideId, ((ChangeSlideAction)text.Action[1]).Time));
            Assert.True(((PauseResumeAction)text.Action[3]).Pause);
            Assert.Equal(9, ((SeekInVideoAction)text.Action[4]).Time);
            Assert.Equal("media/a.png", Assert.IsType<ImageHotspotVisual>(s.Hotspots[1].Visual).Image);
        }

        [Fact]
        public void UnknownVisualTypeLoadsAsNull()
        {
            var file = Path.GetTempFileName();
            // VisualType 99 matches none of the visual classes the first test uses.
            File.WriteAllText(file, "{\"Name\":\"L\",\"Slides\":[{\"Name\":\"S\",\"Hotspots\":[{\"Name\":\"H\",\"Visual\":{\"VisualType\":99}}]}]}");

            var loaded = FileHelper.LoadLesson(file);

            Assert.Null(loaded.Slides[0].Hotspots[0].Visual);
        }
    }
}
