/*
 * Finds the app's external files directories on Android and returns their paths, optionally
 * filtered to emulated or removable volumes. GetExternalFilesDirectoriesObjects asks the current
 * Unity activity for its external files directories. It keeps only those whose volume matches the
 * requested type and is mounted read-write or read-only. GetExternalFilesDirectories turns the
 * kept Java File objects into absolute path strings and disposes them. GetExternalDirectories then
 * climbs four parent levels from each path to reach the volume root. Every call goes through
 * Unity's Android Java bridge.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;
using UnityEngine;

namespace TalviRen.VideoPlayer
{
    public static class AndroidStorageUtility
    {
        /// <summary>
        /// Values combine bitwise; all is -1, so every bit is set and HasFlag is true for both
        /// emulated and removable, while none matches nothing.
        /// </summary>
        [Flags]
        public enum ExternalStorageType
        {
            none = 0,
            emulated = 1 << 0,
            removable = 1 << 1,
            all = -1
        }

        public static List<string> EmulatedExternalDirectories
        {
            get
            {
                return GetExternalDirectories(ExternalStorageType.emulated);
            }
        }

        public static List<string> RemovableExternalDirectories
        {
            get
            {
                return GetExternalDirectories(ExternalStorageType.removable);
            }
        }

        public static List<string> EmulatedExternalFilesDirectories
        {
            get
            {
                return GetExternalFilesDirectories(ExternalStorageType.emulated);
            }
        }

        public static List<string> RemovableExternalFilesDirectories
        {
            get
            {
                return GetExternalFilesDirectories(ExternalStorageType.removable);
            }
        }

        /// <summary>
        /// Rewrites the list in place. With the usual Android layout,
        /// /storage/emulated/0/Android/data/&lt;package&gt;/files loses files, &lt;package&gt;,
        /// data and Android, giving /storage/emulated/0.
        /// </summary>
        public static List<string> GetExternalDirectories(ExternalStorageType externalStorageType)
        {
            var directories = GetExternalFilesDirectories(externalStorageType);

            for (int i = 0; i < directories.Count; i++)
            {
                DirectoryInfo info = new DirectoryInfo(directories[i]);
                directories[i] = info.Parent.Parent.Parent.Parent.FullName;
            }

            return directories;
        }


        /// <summary>
        /// Each Java File is disposed inside the lambda right after getAbsolutePath. ToList forces
        /// that to happen now, so the caller only receives plain strings and holds no Java
        /// references.
        /// </summary>
        public static List<string> GetExternalFilesDirectories(ExternalStorageType externalStorageType)
        {
            return GetExternalFilesDirectoriesObjects(externalStorageType).Select(directoryPathObject => { using (directoryPathObject) { return directoryPathObject.Call<string>("getAbsolutePath"); } }).ToList();
        }

        private static List<AndroidJavaObject> GetExternalFilesDirectoriesObjects(ExternalStorageType externalStorageType)
        {
            List<AndroidJavaObject> mediaDirectories = new List<AndroidJavaObject>();
            using (AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaClass environmentClass = new AndroidJavaClass("android.os.Environment"))
            {
                // getExternalFilesDirs returns one java.io.File per shared or external storage
                // volume the app can use.
                AndroidJavaObject[] externalFilesDirectories = activity.Call<AndroidJavaObject[]>("getExternalFilesDirs", new object[] { "" });
                // The mount-state constants are read from android.os.Environment, so the
                // comparison below uses the platform's own strings.
                string externalStorageMounted = environmentClass.GetStatic<string>("MEDIA_MOUNTED");
                string externalStorageMountedReadOnly = environmentClass.GetStatic<string>("MEDIA_MOUNTED_READ_ONLY");

                foreach (AndroidJavaObject directory in externalFilesDirectories)
                {
                    bool isEmulated = environmentClass.CallStatic<bool>("isExternalStorageEmulated", directory);
                    bool isRemovable = environmentClass.CallStatic<bool>("isExternalStorageRemovable", directory);

                    // A volume is kept as emulated when Android reports it emulated; it counts as
                    // removable only when it is not emulated and is removable, so a volume
                    // reporting both is treated as emulated. With all, both kinds pass.
                    if ((isEmulated && externalStorageType.HasFlag(ExternalStorageType.emulated)) || (!isEmulated && isRemovable && externalStorageType.HasFlag(ExternalStorageType.removable)))
                    {
                        // Read-only mounts are accepted too, so a write-protected card is still
                        // listed; unmounted or other states are dropped.
                        if (environmentClass.CallStatic<string>("getExternalStorageState", directory).Equals(externalStorageMounted) || environmentClass.CallStatic<string>("getExternalStorageState", directory).Equals(externalStorageMountedReadOnly))
                        {
                            mediaDirectories.Add(directory);
                        }
                    }
                }
                // Only the returned Java objects are kept; disposing them is left to the caller.
                foreach (AndroidJavaObject directory in externalFilesDirectories.Except(mediaDirectories))
                {
                    // Except compares by reference, so only the directories not added to
                    // mediaDirectories are released here.
                    directory.Dispose();
                }
            }
            return mediaDirectories;
        }
    }
}
