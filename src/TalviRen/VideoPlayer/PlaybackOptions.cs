/*
 * Wraps a playback option key string; each static property builds a new instance with a fixed key,
 * so two instances are never the same object and must be compared by Value.
 */
namespace TalviRen.VideoPlayer
{
    public class PlaybackOptions
    {
        public PlaybackOptions(string value)
        {
            this.Value = value;
        }

        public string Value { get; set; }

        public static PlaybackOptions Autoplay
        {
            get { return new PlaybackOptions("autoplaysinglevideo"); }
        }

        public static PlaybackOptions Loop
        {
            get { return new PlaybackOptions("loopingvideos"); }
        }

        public static PlaybackOptions HeadsetMount
        {
            get { return new PlaybackOptions("headsetmount"); }
        }
    }
}
