namespace TalviRen.VideoPlayer
{
    /// <summary>
    /// Display types, named after the file name suffix that selects them (mono has none).
    /// </summary>
    public enum VideoType
    {
        mono,
        eac,
        eac_stereo,
        stereo_lr,
        stereo_tb,
        regular_2d
    }
}
