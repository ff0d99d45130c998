public enum FetchEnqueueAction
{
    /// <summary>
    /// -1 means leave the request's enqueue action unset; the other values are passed as ints to
    /// the Java EnqueueAction.valueOf.
    /// </summary>
    Default = -1,
    ReplaceExisting = 0,
    IncrementFileName = 1,
    DoNotEnqueueIfExisting = 2,
    UpdateAccordingly = 3
}

    
/// <summary>
/// Values must stay in step with nl.ElraNo.Status, since callers cast between the two by number.
/// </summary>
public enum FetchStatus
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
