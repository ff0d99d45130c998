// The start (host): Unity's player loop, run on this thread at about 60 frames a second.
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Obletro.Host
{
    public static class Frames
    {
        public const float FrameTime = 1f / 60;

        /// <summary>Runs frames for the given real time.</summary>
        public static void Run(float seconds)
        {
            var clock = Stopwatch.StartNew();
            do
                Step();
            while (clock.Elapsed.TotalSeconds < seconds);
        }

        /// <summary>One frame, then the rest of its 1/60 s.</summary>
        public static void Step()
        {
            var clock = Stopwatch.StartNew();
            EngineLoop.RunFrame();
            var left = FrameTime - clock.Elapsed.TotalSeconds;
            if (left > 0)
                Thread.Sleep((int)(left * 1000));
        }
    }
}
