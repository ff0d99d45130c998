/*
 * Edit-time extras saved beside a lesson: selected video ids, and pictures as stored file name
 * plus display name.
 */
using System.Collections.Generic;

namespace Obletro.Creator
{
    public class LessonEditData
    {
        public List<long> AddedVideos { get; set; }
        public List<AddedImage> AddedImages { get; set; }

        public class AddedImage
        {
            public string FileName { get; set; }
            public string Name { get; set; }
        }
    }
}
