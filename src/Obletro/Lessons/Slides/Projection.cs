namespace Obletro.Lessons.Slides
{
    /// <summary>
    /// How a 360° frame is mapped: equirectangular, or equi-angular cubemap (title suffix _eac).
    /// </summary>
    public enum Projection
    {
        Equirectangular,
        Equiangular
    }
}
