namespace Obletro.Lessons.Hotspots
{
    /// <summary>
    /// Kind of a hotspot action; saved as its number in the action's "Type" field.
    /// </summary>
    public enum HotspotActionType
    {
        ChangeLesson,
        PauseResume,
        SeekInVideo,
        ChangeSlide,
        FinishLesson
    }
}
