/*
 * Moves lessons between the editor repository and zipped packages holding lesson.json,
 * editData.json and a media folder of pictures. TrySave validates the slides and builds the
 * package in the temporary cache. It then adds a new library lesson, uploads the package and
 * finally removes the old lesson. TryOpenLesson unpacks a lesson file obtained from
 * LibraryController into the cache and refills the repository. StartNewEdit resets the repository
 * to an empty lesson. ReplaceVideos downloads a shared lesson, rewrites its video ids to the
 * copies listed in the share response and uploads it again.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Obletro.Api;
using Obletro.Data.Api.Model;
using Obletro.Lessons;
using Obletro.Lessons.Actions;
using Obletro.Lessons.Hotspots;
using Obletro.Lessons.Slides;
using Obletro.Library;
using Obletro.UI.Popup;
using Obletro.Utilities;
using UnityEngine;

namespace Obletro.Creator
{
    public class SaveLoadLessonService
    {
        private readonly LibraryRepository libraryRepository;
        private readonly LibraryController libraryController;
        private readonly EditLessonRepository editLessonRepository;
        private readonly ErrorPopup.Factory errorPopupFactory;

        public SaveLoadLessonService(LibraryRepository libraryRepository, LibraryController libraryController,
            EditLessonRepository editLessonRepository, ErrorPopup.Factory errorPopupFactory)
        {
            this.libraryRepository = libraryRepository;
            this.libraryController = libraryController;
            this.editLessonRepository = editLessonRepository;
            this.errorPopupFactory = errorPopupFactory;
        }

        public async Task ReplaceVideos(AddShareResponse addShareResponse)
        {
            long lessonId = addShareResponse.id;
            // Everything is unpacked into one replace_videos folder, with both JSON files expected
            // at the zip's root.
            string unpackedPath = Path.Combine(Application.temporaryCachePath, "replace_videos");
            string lessonPath = Path.Combine(Application.temporaryCachePath, "replace_videos", "lesson.json");
            string editDataPath = Path.Combine(Application.temporaryCachePath, "replace_videos", "editData.json");

            //See if an unpacked folder already exist, and if so, remove it.
            string zipFile = string.Empty;

            if (Directory.Exists(unpackedPath))
            {
                // Clearing the folder matters because ExtractToDirectory without the overwrite
                // flag throws when a file already exists.
                Directory.Delete(unpackedPath, true);
            }

            //Fetch from external server
            zipFile = await libraryRepository.DownloadLessonAsync(lessonId);

            //Unpack file
            ZipFile.ExtractToDirectory(zipFile, unpackedPath);
            // The zip path is reused for the rebuilt package, and CreateFromDirectory throws if
            // that file exists.
            File.Delete(zipFile);

            LessonEditData lessonData = FileHelper.LoadLessonData(editDataPath);
            Lesson lesson = FileHelper.LoadLesson(lessonPath);

            // Per old video, pair it with the new video
            var newVideos = new System.Collections.Generic.Dictionary<long, long>();
            foreach (int videoId in addShareResponse.video_files)
            {
                // The map is keyed by the id of the video each share file copies. For example,
                // share file 57 that copies 12 gives newVideos[12] = 57, while file 60 with no
                // CopyOf gives 60 -> 60. When two files copy the same original, the later one
                // wins.
                var vidDetails = await libraryRepository.GetVideoDetailsFileAsync(videoId);

                if (vidDetails.CopyOf != null) // Contains reference to original video.
                {
                    newVideos[vidDetails.CopyOf.Id] = videoId;
                }
                else // Contains its own id
                {
                    newVideos[videoId] = videoId;
                }
            }

            // Old ids without an entry in the share response drop out of the edit data.
            lessonData.AddedVideos = newVideos.Values.ToList();

            bool hasUnmatchedVideo = false;

            foreach (Slide slide in lesson.Slides)
            {
                // Slides whose video id is not a key keep their old id and set the flag.
                if (newVideos.TryGetValue(slide.Background.VideoId, out long newVideoId))
                {
                    slide.Background.VideoId = newVideoId;
                }
                else
                {
                    hasUnmatchedVideo = true;
                }
            }

            if (hasUnmatchedVideo)
            {
                // The popup is informational only. The lesson is still saved and uploaded with
                // those slides unchanged.
                errorPopupFactory.Create(
                    "Helaas bestaan niet alle video's van deze les. Bewerk deze les om het op te lossen.");
            }

            //Overwrite files
            FileHelper.SaveLesson(lesson, lessonPath);
            // After saving, the folder is zipped back to the downloaded path and uploaded under
            // the same lesson id, with progress ignored.
            FileHelper.SaveLessonEditData(lessonData, editDataPath);

            //Zip
            ZipFile.CreateFromDirectory(unpackedPath, zipFile);

            //Push to External server.
            await libraryRepository.UploadLessonAsync(lessonId, new FileInfo(zipFile), (_) => { });

            //Remove folder
            Directory.Delete(unpackedPath, true);
        }

        public void StartNewEdit()
        {
            // Textures are destroyed before the list is cleared.
            foreach (AddedPicture picture in editLessonRepository.SelectedPictures)
            {
                picture.Dispose();
            }

            editLessonRepository.SelectedPictures.Clear();

            editLessonRepository.EditingLesson = new Lesson();
            editLessonRepository.EditingLesson.Name = "Nieuwe les";
            // -1 marks a lesson that is not in the library yet, so TrySave has no old lesson to
            // remove or carry preload state from.
            editLessonRepository.EditingLessonId = -1;
            editLessonRepository.SelectedVideos.Clear();
            // Through EditLessonService.OnLessonChanged, this raises every editor event.
            editLessonRepository.TriggerLessonChanged();
        }

        public bool TryOpenLesson(long lessonId)
        {
            // When no file is found, the repository is left untouched and the method returns
            // false.
            if (libraryController.TryGetLessonFile(lessonId, out string fileName))
            {
                try
                {
                    // Clean up the temporary media path
                    string picturesTempPath = Path.Combine(Application.temporaryCachePath, "media");
                    // Old picture copies and stale extracted media are removed so they cannot mix
                    // with this lesson's files.
                    string lessonPath = Path.Combine(Application.temporaryCachePath, "lesson.json");
                    string editDataPath = Path.Combine(Application.temporaryCachePath, "editData.json");

                    if (Directory.Exists(EditLessonRepository.GetPictureDirectory()))
                    {
                        Directory.Delete(EditLessonRepository.GetPictureDirectory(), true);
                    }

                    if (Directory.Exists(picturesTempPath))
                    {
                        Directory.Delete(picturesTempPath, true);
                    }

                    // Extract content
                    ZipFile.ExtractToDirectory(fileName, Application.temporaryCachePath, true);

                    // Read files
                    editLessonRepository.EditingLesson = FileHelper.LoadLesson(lessonPath);
                    // Any exception from here on is logged and yields false, and whatever has
                    // already been assigned to the repository stays.
                    editLessonRepository.EditingLessonId = lessonId;

                    LessonEditData lessonEditData = FileHelper.LoadLessonData(editDataPath);

                    editLessonRepository.SelectedVideos.Clear();
                    // Textures of pictures already in the list are released before it is cleared.
                    foreach (AddedPicture picture in editLessonRepository.SelectedPictures)
                    {
                        picture.Dispose();
                    }

                    editLessonRepository.SelectedPictures.Clear();
                    // Videos come straight from the edit data.
                    editLessonRepository.SelectedVideos.AddRange(lessonEditData.AddedVideos);
                    foreach (LessonEditData.AddedImage addedImage in lessonEditData.AddedImages)
                    {
                        // The file name from the edit data is resolved inside the directory. A
                        // name that escapes it throws InvalidDataException, which the catch below
                        // turns into false.
                        string targetPath = CombineInsideDirectory(EditLessonRepository.GetPictureDirectory(), addedImage.FileName);
                        System.IO.File.Move(CombineInsideDirectory(picturesTempPath, addedImage.FileName), targetPath);
                        // The ids are newly generated, so they no longer match the GUID in the
                        // stored file name.
                        editLessonRepository.SelectedPictures.Add(new AddedPicture(Guid.NewGuid(),
                            addedImage.Name, targetPath));
                    }

                    editLessonRepository.TriggerLessonChanged();
                    return true;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the full path of fileName under baseDirectory, or throws when it resolves
        /// elsewhere. The trailing separator stops "/c/media" from accepting "/c/media2/p.png".
        /// With base "/c/media", "p.png" gives "/c/media/p.png", while "../lesson.json" resolves to
        /// "/c/lesson.json" and throws. A rooted fileName replaces the base in Path.Combine and
        /// fails the check too.
        /// </summary>
        private static string CombineInsideDirectory(string baseDirectory, string fileName)
        {
            string basePath = Path.GetFullPath(baseDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDirectory, fileName));

            if (!fullPath.StartsWith(basePath, StringComparison.Ordinal))
            {
                throw new InvalidDataException($"Invalid picture file name in lesson data: {fileName}");
            }

            return fullPath;
        }

        public async Task<UploadLessonResult> TrySave(Action<float> progressUpdateAction)
        {
            // An empty lesson is rejected before any file work.
            if (!editLessonRepository.EditingLesson.Slides.Any())
            {
                return new UploadLessonResult(false, LessonError.NoSlides, "");
            }

            var slideIds = new System.Collections.Generic.HashSet<Guid>(
                editLessonRepository.EditingLesson.Slides.Select(s => s.Id));

            // Checks run slide by slide, actions first and then the background, and the first
            // failure is returned.
            var videoIds = new System.Collections.Generic.HashSet<long>(editLessonRepository.SelectedVideos);

            foreach (Slide slide in editLessonRepository.EditingLesson.Slides)
            {
                foreach (Hotspot hotspot in slide.Hotspots)
                {
                    foreach (IHotspotAction action in hotspot.Action)
                    {
                        if (action.Type == HotspotActionType.ChangeSlide)
                        {
                            var changeSlideAction = action as ChangeSlideAction;
                            // Validation slide destination
                            if (!slideIds.Contains(changeSlideAction.SlideId))
                            {
                                // The cast relies on every action typed ChangeSlide being a
                                // ChangeSlideAction.
                                return new UploadLessonResult(false, LessonError.Action,
                                    "De hotspot " + hotspot.Name + " in slide " + slide.Name +
                                    " verwijst naar een slide die niet (meer) bestaan.");
                            }
                        }
                    }
                }

                // A slide without a background counts as -1. A background whose video was taken
                // out of the selection also fails here.
                if (!videoIds.Contains(slide.Background?.VideoId ?? -1))
                {
                    return new UploadLessonResult(false, LessonError.Media, "Slide \"" + slide.Name + "\" heeft geen geldige video.");
                }
            }

            // A new GUID folder per save keeps leftovers from earlier saves apart, while the zip
            // always goes to the same lesson.zip.
            string pathToTempStorage = Path.Combine(Application.temporaryCachePath, Guid.NewGuid().ToString());
            string lessonPath = Path.Combine(pathToTempStorage, "lesson.json");
            string editDataPath = Path.Combine(pathToTempStorage, "editData.json");
            string pictures = Path.Combine(pathToTempStorage, "media");
            string zipTarget = Path.Combine(Application.temporaryCachePath, "lesson.zip");
            // Each picture is recorded by its stored file name, which is also its name in the
            // media folder, so TryOpenLesson can find it there.
            var lessonEditData = new LessonEditData()
            {
                AddedVideos = editLessonRepository.SelectedVideos,
                AddedImages = editLessonRepository.SelectedPictures.Select(s => new LessonEditData.AddedImage()
                {
                    FileName = s.FileName,
                    Name = s.Name
                }).ToList()
            };

            try
            {
                Directory.CreateDirectory(pathToTempStorage);
                Directory.CreateDirectory(pictures);

                foreach (AddedPicture addedPicture in editLessonRepository.SelectedPictures)
                {
                    File.Copy(addedPicture.FileInfo.FullName, Path.Combine(pictures, addedPicture.FileInfo.Name));
                }

                FileHelper.SaveLesson(editLessonRepository.EditingLesson, lessonPath);
                FileHelper.SaveLessonEditData(lessonEditData, editDataPath);
                
                // File.Delete does not throw for a missing file, and CreateFromDirectory needs the
                // destination not to exist.
                File.Delete(zipTarget);
                ZipFile.CreateFromDirectory(pathToTempStorage, zipTarget);
                // The temporary folder is only deleted when every step succeeds.
                Directory.Delete(pathToTempStorage, true);
            }
            catch (UnauthorizedAccessException e)
            {
                Debug.LogError(e);
                return new UploadLessonResult(false, LessonError.UnauthorizedAccess, "");
            }
            catch (DirectoryNotFoundException e)
            {
                // DirectoryNotFoundException derives from IOException, so its handler has to come
                // before the IOException one.
                Debug.LogError(e);
                return new UploadLessonResult(false, LessonError.DirectoryNotFound, "");
            }
            catch (IOException e)
            {
                Debug.LogError(e);
                return new UploadLessonResult(false, LessonError.File, e.Message);
            }

            bool wasPreloaded = false;
            // Read before AddNewLessonAsync overwrites EditingLessonId.
            long existingLessonId = editLessonRepository.EditingLessonId;

            // Editing an existing lesson adds a new one and deletes the old one only once the new
            // one is uploaded, so the id changes after a save and a failed save loses nothing.
            if (existingLessonId >= 0)
            {
                System.Collections.Generic.List<long> preloadedLessons = PlayerPrefsPreloadSelector.GetPreloadedLessons();
                // The preload state is keyed by the old id and must be carried over to the new one.
                wasPreloaded = preloadedLessons.Contains(existingLessonId);
            }

            //Create new lesson
            try
            {
                Video360ListResponse addLessonResult =
                    await libraryRepository.AddNewLessonAsync(editLessonRepository.EditingLesson.Name,
                        editLessonRepository.SelectedVideos);
                
                // From here the editor refers to the new id, even if the upload below fails. A
                // retry then adds yet another lesson and removes this one.
                editLessonRepository.EditingLessonId = addLessonResult.Id;
            }
            catch (System.Net.WebException e)
            {
                Debug.LogError($"Exception while uploading lesson {editLessonRepository.EditingLessonId}: {e}");
                return new UploadLessonResult(false, LessonError.Network, e.Message);
            }

            if (wasPreloaded)
            {
                // The preload entry is added under the new id before the upload starts.
                PlayerPrefsPreloadSelector.AddPreloadedLesson(editLessonRepository.EditingLessonId);
            }

            //Upload
            try
            {
                await libraryRepository.UploadLessonAsync(editLessonRepository.EditingLessonId, new FileInfo(zipTarget),
                    progressUpdateAction);
            }
            catch (System.Net.WebException e)
            {
                Debug.LogError(e);
                return new UploadLessonResult(false, LessonError.Network, e.Message);
            }

            if (existingLessonId >= 0)
            {
                //Remove existing lesson
                try
                {
                    // A failure here returns a network error even though the new lesson has
                    // already been uploaded.
                    await libraryRepository.RemoveLesson(existingLessonId);
                }
                catch (System.Net.WebException e)
                {
                    Debug.LogError($"Exception while removing lesson {existingLessonId}: {e}");
                    return new UploadLessonResult(false, LessonError.Network, e.Message);
                }
            }

            // The remaining fields keep their defaults.
            return new UploadLessonResult()
            {
                Success = true
            };
        }
    }
}
