namespace Obletro.Creator
{
    /// <summary>
    /// Why saving a lesson failed; see UploadLessonResult.
    /// </summary>
    public enum LessonError
    {
        NoSlides,
        UnauthorizedAccess,
        DirectoryNotFound,
        Network,
        File,
        Action,
        Media
    }
}
