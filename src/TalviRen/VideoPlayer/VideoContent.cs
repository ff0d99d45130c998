/*
 * Describes one playable item by its file paths and name, and classifies its layout from the file
 * name's suffix through an indexer.
 */
namespace TalviRen.VideoPlayer
{
    public class VideoContent : IVideoContent, IContent
    {
        /// <summary>
        /// Each case lowercases Name and tests its ending. For example "clip_eac_lr" matches
        /// eac_stereo and stereo_lr but not eac, so the order in which callers check the types
        /// decides the result. Any other VideoType, such as mono, returns true, and a null Name
        /// throws.
        /// </summary>
        public bool this[VideoType suffixType]
        {
            get
            {
                switch (suffixType)
                {
                    case VideoType.eac:
                        return Name.ToLower().EndsWith("_eac", true, null);

                    case VideoType.eac_stereo:
                        return Name.ToLower().EndsWith("_eac_lr", true, null) || Name.ToLower().EndsWith("_eac_tb", true, null) || Name.ToLower().EndsWith("_eacstereo", true, null);

                    case VideoType.stereo_lr:
                        return Name.ToLower().EndsWith("_lr", true, null);

                    case VideoType.stereo_tb:
                        return Name.ToLower().EndsWith("_tb", true, null);

                    case VideoType.regular_2d:
                        return Name.ToLower().EndsWith("_2d", true, null);

                    default:
                        return true;

                }
            }
        }

        public string Path { get; set; }
        public string IconPath { get; set; }
        public string Name { get; set; }
        public UnityEngine.Video.VideoClip video { get; set; }
        public string TBE_AudioPath { get; set; }
        /// <summary>
        /// Defaults to Video, and the prebuilt content created in UnityMediaPlayer keeps this
        /// default.
        /// </summary>
        public ContentType Type { get; set; } = ContentType.Video;
    }
}
