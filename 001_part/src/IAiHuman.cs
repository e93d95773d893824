global using IAiHuman = VO.IAiHuman;

namespace VO
{
    /// <summary>
    /// Playback control of a presenter player; the global name IAiHuman stands for it too.
    /// </summary>
    public interface IAiHuman
    {
        /// <summary>
        /// Seconds played in the current video.
        /// </summary>
        double GetCurrentTime();

        void Play();

        void Seek(double time);

        void StopPlay();
    }
}
