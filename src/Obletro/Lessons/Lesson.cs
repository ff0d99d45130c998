/*
 * A named lesson with a description, made of a slide list that starts empty.
 */
using System.Collections.Generic;
using Obletro.Lessons.Slides;

namespace Obletro.Lessons
{
    public class Lesson
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public List<Slide> Slides { get; set; } = new List<Slide>();
    }
}
