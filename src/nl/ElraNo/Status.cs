/*
 * Integer values matter, because FetchStatus values are cast to this enum.
 */
namespace nl.ElraNo
{
    public enum Status
    {
        None = 0,
        Queued = 1,
        Downloading = 2,
        Paused = 3,
        Completed = 4,
        Cancelled = 5,
        Failed = 6,
        Removed = 7,
        Deleted = 8,
        Added = 9
    }
}
