/*
 * Builds a map from group key to video content lists by scanning subfolders of a "VRVideos"
 * content directory, one subfolder for each VideoDataHolder entry. Each video is paired with an
 * icon file and an audio file of matching name. SetData must run first to fill the map; TryGet
 * then reads whole groups or single items, and AddVideoFiles appends more. The format arrays given
 * to the constructor decide which extensions count as video, image and audio.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.Video;

namespace TalviRen.VideoPlayer{
	public class VideoContentRepository
	{
        private VideoDataHolder videoData;
        private string currentFolderPath;
        private string[] supportedVideoFormats;
        private string[] supportedImageFormats;
        private string[] supportedAudioFormats;

        /// <summary>
        /// Keyed by DataHolder key. Each list keeps scan order: format by format, then file order
        /// within each format.
        /// </summary>
        private readonly Dictionary<string, List<VideoContent>> videos = new Dictionary<string, List<VideoContent>>();

        /// <summary>
        /// Replaced for every existing folder GetContentInFolder scans and filled by
        /// GetSupportingContent with matched icon and audio names, lowercased and without
        /// extension. After SetData it holds only names from the last existing folder, plus any
        /// added by later CreateVideoContent calls.
        /// </summary>
        private List<string> supportingIcons = new List<string>();
        public List<string> SupportingIcons { get { return supportingIcons; } }

        private List<DataHolder> pathsToVideos = new List<DataHolder>();
        private string contentDirectory;
        /// <summary>
        /// Written by the GetSprite callback and shared across all GetSprite calls.
        /// </summary>
        Sprite sprite;

        /// <summary>
        /// Arrays are stored as given. A null image or audio array makes every icon or audio path
        /// empty, and a null video array makes each folder scan log an error and return an empty
        /// list.
        /// </summary>
        public VideoContentRepository(string[] videoFormats, string[] imageFormats, string[] audioFormats)
        {
            supportedVideoFormats = videoFormats;
            supportedImageFormats = imageFormats;
            supportedAudioFormats = audioFormats;
        }

        public IEnumerable<string> GetAllVideoPaths()
        {
            return videos.Values.SelectMany(v => v).Select(v => v.Path);
        }

        public void SetData(VideoDataHolder videoDataHolder)
        {
            videoData = videoDataHolder;

            // Missing permissions are only logged; the scan still proceeds.
            if (!Permission.HasUserAuthorizedPermission(Permission.ExternalStorageRead))
            {
                Debug.LogError("No Read Permission");
            }
            if (!Permission.HasUserAuthorizedPermission(Permission.ExternalStorageWrite))
            {
                Debug.LogError("No Write Permission");
            }

            contentDirectory = FileUtilities.GetContentDirectory("VRVideos");
            if(string.IsNullOrEmpty(contentDirectory))
            {
                LogScreen.Instance.SetLogText("not working");
            }
            else
            {
                LogScreen.Instance.SetLogText(contentDirectory);
            }

            // Uses Dictionary.Add, so a key repeated in pathData, or a second SetData call, throws
            // ArgumentException.
            pathsToVideos = videoData.pathData;
            foreach (DataHolder data in pathsToVideos)
            {
                // A missing folder, or no content directory, gives an empty list, so the key is still added.
                List<VideoContent> content = string.IsNullOrEmpty(contentDirectory) ? new List<VideoContent>() : GetContentInFolder(Path.Combine(contentDirectory, data.name));
                videos.Add(data.key, content);
            }

            
        }

        public void AddVideoFiles(string groupKey, IEnumerable<string> videoFiles)
        {
            // Creates the group on first use, so files can be added under keys SetData never saw.
            // Paths are not checked for existence or format here.
            if (!videos.ContainsKey(groupKey))
            {
                videos.Add(groupKey, new List<VideoContent>());
            }
            foreach (var videoFile in videoFiles)
            {
                VideoContent video = CreateVideoContent(videoFile);
                videos[groupKey].Add(video);
            }
        }

        /// <summary>
        /// Gets all Video Content for a specific Event.
        /// </summary>
        public bool TryGet(string key, out IEnumerable<VideoContent> videos)
        {
            // Returns the stored list itself, so a caller holding it also sees later AddVideoFiles
            // additions. An unknown key yields an empty array and false.
            if(this.videos.TryGetValue(key, out List<VideoContent> content))
            {
                videos = content; 
                return true;
            }

            videos = Array.Empty<VideoContent>();
            return false;
        }

        /// <summary>
        /// Gets a single Video Content by name for a specific Event.
        /// </summary>
        public bool TryGet(string key, string videoName, out VideoContent video)
        {
            // Names are compared exactly and case-sensitively, and the first match wins. A missing
            // group or name gives null and false.
            video = null;
            if (TryGet(key, out IEnumerable<VideoContent> content))
            {
                video = content.FirstOrDefault(v => v.Name == videoName);
                return video != null;
            }

            return false;
        }

        /// <summary>
        /// Gets the Previous Folder path from a Selected Folder path.
        /// </summary>
        public string GetPreviousFolder(string fromPath)
        {
            // Returns an empty string when the folder's name without extension equals
            // StaticVariables.VREventFolder, which stops upward navigation there. Otherwise it
            // returns the parent's full path.
            fromPath = Path.GetFullPath(fromPath);
            // Finds Directory above path.
            return Path.GetFileNameWithoutExtension(fromPath) != StaticVariables.VREventFolder ? Path.GetFullPath(Directory.GetParent(fromPath).ToString()) : string.Empty;
        }

        #region Private Content
        /// <summary>
        /// Gets all content in a specific folder.
        /// </summary>
        private List<VideoContent> GetContentInFolder(string fromPath)
        {
            var videos = new List<VideoContent>();
            try
            {
                // A missing folder returns an empty list and leaves supportingIcons and
                // currentFolderPath unchanged.
                if (System.IO.Directory.Exists(fromPath))
                {
                    supportingIcons = new List<string>();
                    foreach (var type in supportedVideoFormats)
                    {

                        // The pattern "*." + type expects formats without a dot, so "mp4" gives
                        // "*.mp4". A format listed twice adds the same files twice.
                        string[] videoSourcesOfType = Directory.GetFiles(fromPath, "*." + type);
                        foreach (var videoSource in videoSourcesOfType)
                        {
                            videos.Add(CreateVideoContent(videoSource));
                        }
                    }
                    currentFolderPath = fromPath;
                }
            }
            catch (Exception e)
            {
                // Any IO error is logged, and the videos found before it are still returned.
                Debug.LogError(e);
            }
            return videos;
        }

        public VideoContent CreateVideoContent(string path)
        {
            // The icon is matched on "<name>_icon" and the audio on the bare name. For example,
            // "Tour.mp4" looks for an image named "Tour_icon" and an audio file named "Tour".
            string name = Path.GetFileNameWithoutExtension(path);

            string iconPath = GetSupportingContent(path, name + "_icon", ref supportedImageFormats);
            string audioPath = GetSupportingContent(path, name, ref supportedAudioFormats);

            return new VideoContent
            {
                Path = path,
                IconPath = iconPath,
                Name = name,
                TBE_AudioPath = audioPath
            };
        }

        /// <summary>
        /// Scans the folder of path once per format. It returns the first file whose lowercased
        /// name without extension equals the lowercased contentName, or an empty string when none
        /// matches or formats is null.
        /// </summary>
        private string GetSupportingContent(string path, string contentName, ref string[] supportedFormats, bool isBackground = false)
        {
            if (supportedFormats == null)
            {
                return string.Empty;
            }

            foreach (var type in supportedFormats)
            {
                // The pattern "*" + type works with or without a leading dot in the format. This
                // call is not inside a try, so IO errors reach the caller unless it is
                // GetContentInFolder, which catches them.
                string[] filesOfType = Directory.GetFiles(Path.GetDirectoryName(path), "*" + type);
                foreach (var file in filesOfType)
                {
                    var fileName = Path.GetFileNameWithoutExtension(file).ToLower();
                    if (string.Equals(fileName, contentName.ToLower()))
                    {
                        // GetContentInFolder starts a new list for each folder it scans.
                        supportingIcons.Add(fileName);
                        return file;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The result comes only through the shared sprite field, so it is whatever the callback
        /// last stored.
        /// </summary>
        public Sprite GetSprite(VideoContent videoContent)
        {
            SingletonBehaviour<ImageDownloader>.Instance.GetImage(videoContent.IconPath, (tex) =>
            {
                sprite = FileUtilities.TextureToSprite(ref tex);
            }, true);

            // A local image is read before GetImage returns, so the callback has stored this
            // video's sprite by now.
            return sprite;
        }
    }
    #endregion
}
