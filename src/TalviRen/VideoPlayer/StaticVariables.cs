/*
 * Holds app-wide paths set once by the static constructor; AppDataPath is persistentDataPath
 * joined with "VREvent/", keeping the trailing slash.
 */
using System.IO;
using UnityEngine;

namespace TalviRen.VideoPlayer
{
    public class StaticVariables
    {
        public static string AppDataPath;
        public static string VREventPath;
        public static string VREventFolder;

        static StaticVariables()
        {
            VREventFolder = "VREvent";
            AppDataPath = Path.Combine(Application.persistentDataPath, VREventFolder + "/");
        }
    }
}
