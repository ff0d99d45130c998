namespace Obletro.Lessons.Slides
{
    /// <summary>
    /// Kind of a slide's background media.
    /// </summary>
    public enum MediaType
    {
        Video
    }
}
