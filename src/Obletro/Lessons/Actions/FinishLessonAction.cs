/*
 * Hotspot action tagged FinishLesson; it carries no data beyond its type.
 */
using Obletro.Lessons.Hotspots;

namespace Obletro.Lessons.Actions
{
    public class FinishLessonAction : IHotspotAction
    {
        public HotspotActionType Type => HotspotActionType.FinishLesson;
    }
}
