// The start (host): loads the scene, then runs frames and, between them, one console command at a time.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Obletro.Host
{
    public static class Program
    {
        public static void Main() => Run(() => SceneBuilder.Load());

        /// <summary>Loads a scene, then runs frames and, between them, the console commands until quit or end of input.</summary>
        public static void Run(Action loadScene)
        {
            var lines = new LineQueue(Console.In);
            // A file dialog opened by a command reads the next line itself, from the same queue.
            Console.SetIn(lines);
            EngineLoop.Install();
            loadScene();
            Console.WriteLine("Scene loaded. Commands: call, set, click, drag, show, wait, quit.");
            while (true)
            {
                if (lines.TryTake(out var line) && (line == null || !Commands.Execute(line, Console.Out)))
                    break;
                Frames.Step();
            }
            Application.Quit();
            EngineLoop.Reset();
        }

        /// <summary>Standard input read on its own thread, so frames keep running while no line has come.</summary>
        sealed class LineQueue : TextReader
        {
            readonly BlockingCollection<string> lines = new BlockingCollection<string>();

            public LineQueue(TextReader input)
            {
                new Thread(() =>
                {
                    string line;
                    while ((line = input.ReadLine()) != null)
                        lines.Add(line);
                    lines.CompleteAdding();
                }) { IsBackground = true }.Start();
            }

            /// <summary>The next line if one has come; null once input has ended.</summary>
            public bool TryTake(out string line)
            {
                line = null;
                if (lines.TryTake(out line))
                    return true;
                return lines.IsCompleted;
            }

            public override string ReadLine()
            {
                try
                {
                    return lines.Take();
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
        }
    }
}
