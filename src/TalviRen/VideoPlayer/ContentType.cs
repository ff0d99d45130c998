/*
 * Tells whether content plays as a video or shows as a still image.
 */
namespace TalviRen.VideoPlayer
{
    public enum ContentType
    {
        Video,
        Image
    }
}
