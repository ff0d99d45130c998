/*
 * Opens the native file dialog for a single video or picture and stores the folder of the last
 * chosen file in PlayerPrefs. The next dialog of either kind starts in that folder; until a file
 * has been chosen, dialogs start in the user's Documents folder.
 */
using System;
using System.IO;
using System.Linq;
using SFB;
using UnityEngine;

namespace Obletro.Utilities
{
    public static class FileBrowserHelper 
    {
        private const string directoryStartKey = "fileSelectDirectory";

        /// <summary>
        /// The video dialog offers only mp4 files; the picture filter below allows png and jpg.
        /// </summary>
        private static readonly ExtensionFilter[] videoExtensions = new[] {
            new ExtensionFilter("Videobestand", "mp4" ),
        };

        private static readonly ExtensionFilter[] pictureExtensions = new[] {
            new ExtensionFilter("Afbeeldingen", "png", "jpg"),
        };

        private const string videoBrowserTitle = "Video selecteren";
        private const string pictureBrowserTitle = "Afbeelding selecteren";

        public static bool SelectVideo(out string file)
        {
            return SelectFile(videoBrowserTitle, videoExtensions, out file);
        }

        public static bool SelectPicture(out string file)
        {
            return SelectFile(pictureBrowserTitle, pictureExtensions, out file);
        }

        private static bool SelectFile(string title, ExtensionFilter[] extensions, out string file)
        {
            var startDirectory = PlayerPrefs.GetString(directoryStartKey, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            

            var paths = StandaloneFileBrowser.OpenFilePanel(title, startDirectory, extensions, false);

            // Cancelling returns an empty array, so the method returns false, sets file to an
            // empty string and leaves the stored folder unchanged.
            if (paths.Any())
            {
                file = paths.First();
                PlayerPrefs.SetString(directoryStartKey, Path.GetDirectoryName(file));
                PlayerPrefs.Save();
                return true;
            }
            else
            {
                file = String.Empty;
                return false;
            }
        }
}
}
