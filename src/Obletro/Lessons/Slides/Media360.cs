/*
 * Describes the 360 background media of a slide: its media type, projection, stereo packing, a
 * video id and a Uri.
 */
using System;

namespace Obletro.Lessons.Slides
{
    public class Media360
    {
        public MediaType MediaType { get; set; }
        public Projection Projection { get; set; }
        public StereoPacking StereoPacking { get; set; }
        public long VideoId { get; set; }
        public Uri Uri { get; set; }
    }
}
