using System;

namespace TalviRen.VideoPlayer
{
    /// <summary>
    /// Something a fade can wait for: FadeScreen holds at full black until callback is raised.
    /// </summary>
    public interface IFadeCallback
    {
        Action callback { get; set; }
    }
}
