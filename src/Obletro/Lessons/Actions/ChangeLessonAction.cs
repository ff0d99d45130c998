/*
 * Hotspot action data tagged ChangeLesson, carrying the target lesson in LeassonId.
 */
using Obletro.Lessons.Hotspots;

namespace Obletro.Lessons.Actions
{
    public class ChangeLessonAction : IHotspotAction
    {
        public HotspotActionType Type => HotspotActionType.ChangeLesson;
        public long LeassonId { get; set; }
    }
}
