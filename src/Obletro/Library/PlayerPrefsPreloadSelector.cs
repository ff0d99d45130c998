/*
 * Stores three id sets in PlayerPrefs as JSON lists of longs: lessons chosen for preload, media
 * chosen for preload, and media forced into preload. Each add or remove reads the current list,
 * edits it and writes it back, then calls PlayerPrefs.Save at once, so callers need no separate
 * save step. Single-id methods wrap the id in a one-element array and call the batch versions.
 * Readers log the cause and fall back to an empty list when the key is missing or its JSON fails
 * to parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

namespace Obletro.Library
{
    public static class PlayerPrefsPreloadSelector
    {
        /// <summary>
        /// Key names for the stored lists; renaming one orphans the data already saved under the
        /// old key.
        /// </summary>
        private const string PPPreloadedLessons = "preloaded_lessons";
        private const string PPPreloadedMedia = "preloaded_media";
        private const string PPForcedPreloadedMedia = "forced_preloaded_media";

        public static void AddPreloadedLesson(long id)
        {
            AddPreloadedLessons(new[] {id});
        }

        /// <summary>
        /// Adds only ids that are not yet present, so the stored list stays free of duplicates:
        /// stored 3 and 5 plus ids 5 and 7 saves 3, 5 and 7.
        /// </summary>
        public static void AddPreloadedLessons(IEnumerable<long> ids)
        {
            var preloadedLessons = GetPreloadedLessons();

            foreach (var id in ids)
                if (!preloadedLessons.Contains(id))
                    preloadedLessons.Add(id);

            PlayerPrefs.SetString(PPPreloadedLessons, JsonConvert.SerializeObject(preloadedLessons));
            PlayerPrefs.Save();
        }

        public static void RemovePreloadedLesson(long id)
        {
            RemovePreloadedLessons(new[] {id});
        }

        /// <summary>
        /// List.Remove drops only the first match, which is enough because the add methods never
        /// insert a duplicate; ids that are not stored are ignored.
        /// </summary>
        public static void RemovePreloadedLessons(IEnumerable<long> ids)
        {
            var preloadedLessons = GetPreloadedLessons();

            foreach (var id in ids)
                preloadedLessons.Remove(id);

            PlayerPrefs.SetString(PPPreloadedLessons, JsonConvert.SerializeObject(preloadedLessons));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Returns a newly deserialized list on each call. A missing key logs at info level and a
        /// parse exception logs an error, and both cases return an empty list.
        /// </summary>
        public static List<long> GetPreloadedLessons()
        {
            if (PlayerPrefs.HasKey(PPPreloadedLessons))
            {
                var json = PlayerPrefs.GetString(PPPreloadedLessons);

                try
                {
                    return JsonConvert.DeserializeObject<List<long>>(json);
                }
                catch (Exception e)
                {
                    Debug.LogError("Exception while loading preloaded lessons from PlayerPrefs: " + e);
                }
            }
            else
            {
                Debug.Log($"Could not find preloaded lessons in PlayerPrefs");
            }

            return new List<long>(capacity: 0);
        }

        public static void AddPreloadedMedia(long id)
        {
            AddPreloadedMedia(new[] {id});
        }

        public static void AddPreloadedMedia(IEnumerable<long> ids)
        {
            // Reads only the plain media key, so forced ids are not copied into the plain list
            // when it is written back.
            var preloadedMedia = GetPreloadedMedia(addForcedMedia: false);

            foreach (var id in ids)
                if (!preloadedMedia.Contains(id))
                    preloadedMedia.Add(id);

            PlayerPrefs.SetString(PPPreloadedMedia, JsonConvert.SerializeObject(preloadedMedia));
            PlayerPrefs.Save();
        }

        public static void RemovePreloadedMedia(long id)
        {
            RemovePreloadedMedia(new[] {id});
        }

        public static void RemovePreloadedMedia(IEnumerable<long> ids)
        {
            // Also reads without the forced ids, so a removal never writes forced entries into the
            // plain list.
            var preloadedMedia = GetPreloadedMedia(addForcedMedia: false);

            foreach (var id in ids)
                preloadedMedia.Remove(id);

            PlayerPrefs.SetString(PPPreloadedMedia, JsonConvert.SerializeObject(preloadedMedia));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Forced media live under their own key and are edited independently of the plain media
        /// list.
        /// </summary>
        public static void AddForcedPreloadedMedia(IEnumerable<long> ids)
        {
            var forcedPreloadedMedia = GetForcedPreloadedMedia();

            foreach (var id in ids)
                if (!forcedPreloadedMedia.Contains(id))
                    forcedPreloadedMedia.Add(id);

            PlayerPrefs.SetString(PPForcedPreloadedMedia, JsonConvert.SerializeObject(forcedPreloadedMedia));
            PlayerPrefs.Save();
        }

        public static void RemoveForcedPreloadedMedia(IEnumerable<long> ids)
        {
            var preloadedForcedMedia = GetForcedPreloadedMedia();

            foreach (var id in ids)
                preloadedForcedMedia.Remove(id);

            PlayerPrefs.SetString(PPForcedPreloadedMedia, JsonConvert.SerializeObject(preloadedForcedMedia));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// By default returns the union of the plain and forced media lists without duplicates:
        /// plain 1 and 2 with forced 2 and 9 gives 1, 2 and 9. With addForcedMedia false only the
        /// plain list is read. If the plain key is missing or fails to parse, the forced list alone
        /// is returned, which is empty when forced ids were not requested.
        /// </summary>
        public static List<long> GetPreloadedMedia(bool addForcedMedia = true)
        {
            var forcedMedias = new List<long>();
            if (addForcedMedia == true && PlayerPrefs.HasKey(PPForcedPreloadedMedia))
            {
                var json = PlayerPrefs.GetString(PPForcedPreloadedMedia);
                
                try
                {
                    forcedMedias = JsonConvert.DeserializeObject<List<long>>(json);
                }
                catch (Exception e)
                {
                    Debug.LogError("Exception while loading preloaded media from PlayerPrefs: " + e);
                }
            }

            if (PlayerPrefs.HasKey(PPPreloadedMedia))
            {
                var json = PlayerPrefs.GetString(PPPreloadedMedia);

                try
                {
                    var medias = JsonConvert.DeserializeObject<List<long>>(json);
                    return medias.Concat(forcedMedias).Distinct().ToList();
                }
                catch (Exception e)
                {
                    Debug.LogError("Exception while loading preloaded media from PlayerPrefs: " + e);
                }
            }
            else
            {
                Debug.Log($"Could not find preloaded media in PlayerPrefs");
            }

            return forcedMedias;
        }

        /// <summary>
        /// Same handling of a missing key and a parse error as GetPreloadedLessons.
        /// </summary>
        public static List<long> GetForcedPreloadedMedia()
        {
            if (PlayerPrefs.HasKey(PPForcedPreloadedMedia))
            {
                var json = PlayerPrefs.GetString(PPForcedPreloadedMedia);

                try
                {
                    return JsonConvert.DeserializeObject<List<long>>(json);
                }
                catch (Exception e)
                {
                    Debug.LogError("Exception while loading preloaded media from PlayerPrefs: " + e);
                }
            }
            else
            {
                Debug.Log($"Could not find preloaded media in PlayerPrefs");
            }

            return new List<long>();
        }
    }
}
