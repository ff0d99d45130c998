/*
 * Carries the outcome of saving a lesson: whether it succeeded, which kind of error occurred, and
 * an optional message.
 */
namespace Obletro.Creator
{
    public class UploadLessonResult
    {
        public bool Success { get; set; }
        public LessonError LessonError { get; set; }
        public string Message { get; set; }

        public UploadLessonResult() { }

        public UploadLessonResult(bool success, LessonError lessonError, string message = "")
        {
            Success = success;
            LessonError = lessonError;
            Message = message;
        }
    }
}
