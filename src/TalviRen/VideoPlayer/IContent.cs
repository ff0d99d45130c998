namespace TalviRen.VideoPlayer
{
    /// <summary>
    /// Something the player can show: a file path and whether it is a video or a still image.
    /// </summary>
    public interface IContent
    {
        string Path { get; }
        ContentType Type { get; }
    }
}
