/*
 * Small string helpers for splitting names and stripping the content-type suffixes listed in
 * ContentSuffixes.
 */
using System;
using UnityEngine;

namespace TalviRen.VideoPlayer
{
    public class StringUtilities
    {
        public static string[] ContentSuffixes = { "_EAC", "_EAC_TB", "_EAC_LR", "_EACSTEREO", "_TB", "_LR", "_2D" };
        public static string[] Split(string source, char splitAt)
        {
            return source.Split(splitAt);
        }

        /// <summary>
        /// Only the first matching suffix in array order is removed, ignoring case. For
        /// "clip_EAC_TB", "_EAC" does not match but "_EAC_TB" does, giving "clip". A string with no
        /// match is returned unchanged.
        /// </summary>
        public static string RemoveSuffix(string source, string[] suffixes)
        {
            string result = source;
            foreach (var suffix in suffixes)
            {
                if (source.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    result = source.Substring(0, source.Length - suffix.Length);
                    break;
                }
            }
            return result;
        }
    }
}
