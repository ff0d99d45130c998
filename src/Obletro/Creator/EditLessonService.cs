/*
 * Applies editor changes to the lesson held in EditLessonRepository: its name, slides, hotspots,
 * hotspot actions, selected videos and pictures. After each edit it raises the matching change
 * event so listeners can rebuild. The repository's LessonChanged is relayed to all five events, so
 * replacing the whole lesson refreshes everything. Methods that look a slide up through
 * TryGetSlide do nothing, or return null, when the id is unknown. Pictures are copied into the
 * repository's picture directory under a new GUID name, and that copy is deleted again on removal.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Obletro.Data.Api.Model;
using Obletro.Lessons;
using Obletro.Lessons.Actions;
using Obletro.Lessons.Hotspots;
using Obletro.Lessons.Slides;
using Obletro.Library;
using UnityEngine;
using Zenject;

namespace Obletro.Creator
{
    public class EditLessonService : IDisposable
    {
        public event Action VideoListChanged;
        public event Action PictureListChanged;
        public event Action SlidesChanged;
        public event Action HotspotChanged;
        public event Action<string> ProjectNameChanged;

        private readonly LibraryRepository libraryRepository;
        private readonly EditLessonRepository editLessonRepository;

        /// <summary>
        /// Reads through to the repository on each access, so a lesson replaced there is seen at
        /// once.
        /// </summary>
        public Lesson EditingLesson => editLessonRepository.EditingLesson;

        public System.Collections.Generic.IEnumerable<long> SelectedVideos => editLessonRepository.SelectedVideos;

        public System.Collections.Generic.IEnumerable<AddedPicture> SelectedPictures =>
            editLessonRepository.SelectedPictures;

        [Inject]
        public EditLessonService(LibraryRepository libraryRepository, EditLessonRepository editLessonRepository)
        {
            this.libraryRepository = libraryRepository;
            this.editLessonRepository = editLessonRepository;

            // The repository's LessonChanged is forwarded through OnLessonChanged.
            editLessonRepository.LessonChanged += OnLessonChanged;
        }

        /// <summary>
        /// Raises every event, passing the current name, so EditingLesson must already be set when
        /// the repository raises LessonChanged.
        /// </summary>
        public void OnLessonChanged()
        {
            VideoListChanged?.Invoke();
            SlidesChanged?.Invoke();
            HotspotChanged?.Invoke();
            ProjectNameChanged?.Invoke(editLessonRepository.EditingLesson.Name);
            PictureListChanged?.Invoke();
        }

        public void ChangeName(string newName)
        {
            // No event is raised here, so ProjectNameChanged only fires from OnLessonChanged.
            editLessonRepository.EditingLesson.Name = newName;
        }

        public void AddVideo(long id)
        {
            editLessonRepository.SelectedVideos.Add(id);
            // The slide overview also rebuilds on this event, so new videos appear as background
            // options.
            VideoListChanged?.Invoke();
        }

        public void AddPicture(string pictureName, string fileName)
        {
            Guid id = Guid.NewGuid();
            string extension = System.IO.Path.GetExtension(fileName);
            // The copy is named after a new GUID with the source extension, so two pictures that
            // share a source name never collide. For example, "beach.jpg" becomes "<guid>.jpg".
            // The source file is left untouched.
            string targetFile = System.IO.Path.Combine(EditLessonRepository.GetPictureDirectory(),
                $"{id}{extension}");
            System.IO.File.Copy(fileName, targetFile);
            // The AddedPicture loads its texture from the copy, not from the original file. If the
            // copy throws, nothing is added and no event fires.
            editLessonRepository.SelectedPictures.Add(new AddedPicture(id, pictureName, targetFile));

            PictureListChanged?.Invoke();
        }

        public void RemoveVideo(long id)
        {
            // Backgrounds that use the video are cleared first. Those slides then fail TrySave's
            // check for a valid video until a new one is picked.
            foreach (Slide slide in editLessonRepository.EditingLesson.Slides)
            {
                if (slide.Background?.VideoId == id)
                {
                    slide.Background = null;
                }
            }

            editLessonRepository.SelectedVideos.Remove(id);
            // No SlidesChanged is raised. The overview still rebuilds because it also listens to
            // VideoListChanged.
            VideoListChanged?.Invoke();
        }

        public void RemovePicture(Guid id)
        {
            int index = editLessonRepository.SelectedPictures.FindIndex(p => p.Id == id);

            if (index >= 0)
            {
                // The file is deleted and the texture destroyed before the entry is removed, so
                // the index still points at the same picture during both steps. An unknown id
                // changes nothing and raises no event.
                editLessonRepository.SelectedPictures[index].FileInfo.Delete();
                editLessonRepository.SelectedPictures[index].Dispose();
                editLessonRepository.SelectedPictures.RemoveAt(index);
                PictureListChanged?.Invoke();
            }
        }

        public void AddSlide()
        {
            Guid slideId = Guid.NewGuid();
            editLessonRepository.EditingLesson.Slides.Add(new Slide()
            {
                Name = "Nieuwe slide",
                Id = slideId
            });

            // Directly apply the first video to this slide.
            if (editLessonRepository.SelectedVideos.Count > 0)
            {
                // The call is not awaited. SlidesChanged fires straight away, and the background
                // is only assigned once the video details arrive. SetSlideMediaAsync raises no
                // event of its own.
                _ = SetSlideMediaAsync(editLessonRepository.SelectedVideos.First(), slideId).WrapErrors();
            }

            SlidesChanged?.Invoke();
        }

        public void RenameSlide(Guid id, string newSlideName)
        {
            int index = editLessonRepository.EditingLesson.Slides.FindIndex(s => s.Id == id);
            editLessonRepository.EditingLesson.Slides[index].Name = newSlideName;

            SlidesChanged?.Invoke();
        }

        public void SetAsFirstSlide(Guid id)
        {
            // The slide is removed and then reinserted at index 0, so the others keep their order.
            // For example, [A, B, C] with C gives [C, A, B].
            int index = editLessonRepository.EditingLesson.Slides.FindIndex(s => s.Id == id);
            Slide slide = editLessonRepository.EditingLesson.Slides[index];
            editLessonRepository.EditingLesson.Slides.RemoveAt(index);
            editLessonRepository.EditingLesson.Slides.Insert(0, slide);

            SlidesChanged?.Invoke();
        }

        public void RemoveSlide(Guid id)
        {
            int index = editLessonRepository.EditingLesson.Slides.FindIndex(s => s.Id == id);

            if (index >= 0)
            {
                // Hotspot ChangeSlide actions that target this slide are left in place. TrySave
                // later rejects them.
                editLessonRepository.EditingLesson.Slides.RemoveAt(index);
                SlidesChanged?.Invoke();
            }
        }

        public async System.Threading.Tasks.Task SetSlideMediaAsync(long mediaId, Guid slideId)
        {
            // The slide is found before the request, so an unknown slide id makes no network call.
            if (TryGetSlide(slideId, out Slide slide))
            {
                VideoFileDetailsBody videoData = await libraryRepository.GetVideoDetailsFileAsync(mediaId);
                // Projection and stereo packing are derived from the video title. The id and URI
                // come from the fetched details, and the Uri constructor throws on a malformed
                // address.
                slide.Background = new Media360()
                {
                    MediaType = MediaType.Video,
                    Projection = Utilities.VideoNameHelper.GetProjection(videoData.Title),
                    StereoPacking = Utilities.VideoNameHelper.GetStereoPacking(videoData.Title),
                    VideoId = videoData.Id,
                    Uri = new Uri(videoData.Video)
                };
            }
        }

        [CanBeNull]
        public Hotspot AddHotspot(Guid slideId, Vector2 location, float startTime)
        {
            // Returns null when the slide is not found. The new hotspot starts with text visual
            // content, is positioned from the x and y of location, and has TimeEnd 0.
            if (TryGetSlide(slideId, out Slide slide))
            {
                Hotspot hotspot = new Hotspot()
                {
                    Name = "Nieuwe hotspot",
                    Id = Guid.NewGuid(),
                    Visual = new TextHotspotVisual()
                    {
                        Text = "Hotspot tekst"
                    },
                    TimeStart = startTime,
                    TimeEnd = 0,
                    PositionX = location.x,
                    PositionY = location.y
                };

                slide.Hotspots.Add(hotspot);
                HotspotChanged?.Invoke();
                return hotspot;
            }

            return null;
        }

        public void RemoveHotspot(Guid slideId, Guid hotspotId)
        {
            if (TryGetSlide(slideId, out Slide slide))
            {
                // The list is replaced with a filtered copy, which drops every hotspot with that
                // id. HotspotChanged fires even when nothing matched.
                slide.Hotspots = slide.Hotspots.Where(h => h.Id != hotspotId).ToList();

                HotspotChanged?.Invoke();
            }
        }

        public void RemoveHotspotAction(Guid slideId, Guid hotspotId,
            HotspotActionType hotspotActionType)
        {
            if (TryGetSlide(slideId, out Slide slide))
            {
                Hotspot hotspot = slide.Hotspots.FirstOrDefault(h => h.Id == hotspotId);
                // FindIndex removes only the first action of the given type. The event fires only
                // when something was removed.
                int index = hotspot.Action.FindIndex(a => a.Type == hotspotActionType);

                if (index >= 0)
                {
                    hotspot.Action.RemoveAt(index);
                    HotspotChanged?.Invoke();
                }
            }
        }

        public void AddFinishLessonAction(Guid slideId, Guid hotspotId)
        {
            // Only one FinishLesson action
            RemoveHotspotAction(slideId, hotspotId, HotspotActionType.FinishLesson);

            if (TryGetSlide(slideId, out Slide slide))
            {
                Hotspot hotspot = slide.Hotspots.FirstOrDefault(h => h.Id == hotspotId);

                // HotspotChanged can fire twice: once from the removal when an older action
                // existed, and once here.
                hotspot.Action.Add(new FinishLessonAction());
                HotspotChanged?.Invoke();
            }
        }

        public void AddChangeSlideAction(Guid slideId, Guid hotspotId, Guid changeToSlide)
        {
            // Only one change slide action.
            RemoveHotspotAction(slideId, hotspotId, HotspotActionType.ChangeSlide);

            if (TryGetSlide(slideId, out Slide slide))
            {
                Hotspot hotspot = slide.Hotspots.FirstOrDefault(h => h.Id == hotspotId);

                // The target slide id is not checked here. TrySave rejects targets that are
                // missing from the lesson.
                hotspot.Action.Add(new ChangeSlideAction()
                {
                    SlideId = changeToSlide,
                    Time = 0
                });
                HotspotChanged?.Invoke();
            }
        }

        public void AddPauseResumeAction(Guid slideId, Guid hotspotId, bool pause)
        {
            // Only one pause/resume action.
            RemoveHotspotAction(slideId, hotspotId, HotspotActionType.PauseResume);

            if (TryGetSlide(slideId, out Slide slide))
            {
                Hotspot hotspot = slide.Hotspots.FirstOrDefault(h => h.Id == hotspotId);

                // As with the other action setters, any earlier action of this type is removed
                // first, so HotspotChanged may fire twice.
                hotspot.Action.Add(new PauseResumeAction()
                {
                    Pause = pause
                });
                HotspotChanged?.Invoke();
            }
        }

        public void Dispose()
        {
            // Only the textures are destroyed. The pictures stay in the repository list and their
            // files stay on disk.
            foreach (AddedPicture picture in editLessonRepository.SelectedPictures)
            {
                picture.Dispose();
            }
        }

        private bool TryGetSlide(Guid slideId, out Slide slide)
        {
            // Matches the first slide with this id; returns false when there is none.
            slide = editLessonRepository.EditingLesson.Slides.FirstOrDefault(s => s.Id == slideId);
            return slide != null;
        }
    }
}
