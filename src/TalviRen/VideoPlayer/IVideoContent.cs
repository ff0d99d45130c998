namespace TalviRen.VideoPlayer
{
    /// <summary>
    /// Content with an optional spatial audio file; the indexer tells whether the content's name
    /// carries the suffix of a display type.
    /// </summary>
    public interface IVideoContent : IContent
    {
        string TBE_AudioPath { get; }
        bool this[VideoType suffixType] { get; }
    }
}
