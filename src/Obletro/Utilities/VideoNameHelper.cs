/*
 * Encodes a video's projection and stereo layout as a suffix on its name, and reads them back.
 * "_eac" marks Equiangular, then "_lr" or "_tb" marks left-right or top-bottom stereo. A name with
 * neither means Equirectangular and monoscopic.
 */
using Obletro.Lessons.Slides;
using UnityEngine;

namespace Obletro.Utilities
{
    public static class VideoNameHelper
    {
        public static Projection GetProjection(this string name)
        {
            // The stereo markers are removed first so that "_eac" can be checked at the end:
            // "clip_eac_tb" becomes "clip_eac" and yields Equiangular.
            var rawName = name.Replace("_lr", "").Replace("_tb", "");

            if (rawName.EndsWith("_eac"))
            {
                return Projection.Equiangular;
            }

            return Projection.Equirectangular;
        }

        public static StereoPacking GetStereoPacking(this string name)
        {
            // Only the end of the name is checked here, which matches GetSuffix, as it always puts
            // the stereo marker last.
            if (name.EndsWith("_lr"))
            {
                return StereoPacking.StereoLeft;
            }

            if (name.EndsWith("_tb"))
            {
                return StereoPacking.StereoTopBottom;
            }

            return   StereoPacking.Monoscopic;
        }

        public static string RemoveSuffix(this string originalTitle)
        {
            // Removes the markers wherever they occur in the title, not only at the end.
            return originalTitle.Replace("_eac", "").Replace("_lr", "").Replace("_tb", "");
        }

        public static string AddSuffix(this string originalTitle, Projection projection, StereoPacking stereoPacking)
        {
            return originalTitle + GetSuffix(projection, stereoPacking);
        }

        public static string GetSuffix(Projection projection, StereoPacking stereoPacking)
        {
            // For example, Equiangular with StereoTopBottom gives "_eac_tb", and Equirectangular
            // with Monoscopic gives an empty string.
            string suffix = "";

            switch (projection)
            {
                case Projection.Equirectangular:
                    suffix = "";
                break;
                case Projection.Equiangular:
                    suffix = "_eac";
                break;
                default:
                    Debug.LogError($"Case ${projection} is missing");
                break;
            }

            switch (stereoPacking)
            {
                case StereoPacking.StereoLeft:
                    suffix += "_lr";
                break;
                case StereoPacking.StereoTopBottom:
                    suffix += "_tb";
                break;
                case StereoPacking.Monoscopic:
                break;
                default:
                    Debug.LogError($"Case ${projection} is missing");
                break;
            }

            return suffix;
        }
    }
}
