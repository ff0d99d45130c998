namespace Obletro.Lessons.Slides
{
    /// <summary>
    /// How the two eyes share a frame: not at all, top/bottom (suffix _tb) or left/right (_lr).
    /// </summary>
    public enum StereoPacking
    {
        Monoscopic,
        StereoTopBottom,
        StereoLeft
    }
}
