/*
 * Helpers for content folders under Application.persistentDataPath and for turning a loaded
 * texture into a sprite. CreateContentDirectory makes a named folder, GetContentDirectory searches
 * for it by name at most two levels deep, and TextureToSprite wraps a texture in a full-size
 * sprite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TalviRen.VideoPlayer
{
    public class FileUtilities
    {
        public static void CreateContentDirectory(string folder)
        {
            // Each root in this list gets the folder; Directory.CreateDirectory does nothing if it
            // already exists.
            var roots = new List<string>();

            roots.Add(Application.persistentDataPath);

            foreach (var root in roots)
            {
                Directory.CreateDirectory(Path.Combine(root, folder));
            }
        }

        public static string GetContentDirectory(string folder)
        {
            // The permission checks only log; the search below runs regardless.
            if (!UnityEngine.Android.Permission.HasUserAuthorizedPermission(UnityEngine.Android.Permission.ExternalStorageRead))
            {
                Debug.LogError("No Read Permission");
            }
            if (!UnityEngine.Android.Permission.HasUserAuthorizedPermission(UnityEngine.Android.Permission.ExternalStorageWrite))
            {
                Debug.LogError("No Write Permission");
            }

            var directories = Directory.GetDirectories(Application.persistentDataPath).ToList();

            // Each top-level folder is compared by name (ignoring case), then its direct children,
            // before moving on; the first match wins, e.g. "vrevent" finds ".../VREvent". If
            // nothing matches, string.Empty is returned.
            foreach (var directory in directories)
            {
                if (string.Equals(Path.GetFileName(directory), folder, StringComparison.OrdinalIgnoreCase))
                {
                    return directory;
                }

                var subDirectories = Directory.GetDirectories(directory);
                foreach (var subDirectory in subDirectories)
                {
                    if (string.Equals(Path.GetFileName(subDirectory), folder, StringComparison.OrdinalIgnoreCase))
                    {
                        return subDirectory;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The sprite covers the whole texture with a centred (0.5, 0.5) pivot. HideAndDontSave
        /// keeps Unity from unloading the texture as unused, so destroying it is up to the caller.
        /// </summary>
        public static Sprite TextureToSprite(ref Texture2D source)
        {
            //Protect the texture from unity
            source.hideFlags = HideFlags.HideAndDontSave;
            //Generate a new sprite based on the texture
            return Sprite.Create(source, new Rect(0, 0, source.width, source.height), new Vector2(0.5f, 0.5f));
        }
    }
}
