// The example's start: one player, its commands read from standard input (see Player.cs), the frames
// driven in real time, and the screen printed when it changes.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace SolneVo.Example
{
    public static class Program
    {
        static Player player;
        static string lastScreen = string.Empty;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// This starts at zero, so the first frame's delta is the time since the stopwatch started.
        /// </summary>
        static TimeSpan lastFrame;

        public static int Main(string[] args)
        {
            // The handler is subscribed before the player is created, so messages logged during
            // its setup are printed too.
            Engine.Logged += message => Console.WriteLine("  (log) " + message);
            try
            {
                // An ArgumentException from the constructor ends the program with the usage text
                // and exit code 2.
                player = new Player(args);
            }
            catch (ArgumentException)
            {
                Console.Error.WriteLine(Player.Usage);
                return 2;
            }

            BlockingCollection<string> input = new BlockingCollection<string>();
            // Console.ReadLine blocks, so it runs on its own background thread while the main loop
            // keeps stepping frames; CompleteAdding at the end of input lets the loop finish.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    input.Add(line);
                }
                input.CompleteAdding();
            }) { IsBackground = true }.Start();

            // About 1.5 seconds of frames run before the first screen is printed.
            Run(1.5f);
            Print(true);
            while (!input.IsCompleted)
            {
                string line;
                // TryTake waits up to 30 ms for a line; when none arrives, the loop still steps
                // one frame and prints if the first screen line changed.
                if (input.TryTake(out line, 30))
                {
                    Console.WriteLine("> " + line);
                    if (line.Trim() == "quit")
                    {
                        break;
                    }
                    try
                    {
                        // Do returns how many seconds of frames to run after the command; for a
                        // wrapped exception the inner exception's message is shown.
                        Run(player.Do(line.Trim()));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("  " + (e.InnerException ?? e).Message);
                    }
                    if (line.Trim() == "show")
                    {
                        // Clearing the last screen forces the next Print to show it, even if
                        // nothing changed.
                        lastScreen = string.Empty;
                    }
                    Print(true);
                }
                // With zero seconds the do-while still runs exactly one frame.
                Run(0);
                Print(false);
            }
            Engine.Reset();
            return 0;
        }

        // Frames as Unity runs them: each one as long as it really took
        static void Run(float seconds)
        {
            TimeSpan until = clock.Elapsed + TimeSpan.FromSeconds(seconds);
            do
            {
                // Each frame sleeps 30 ms and receives the measured time since the previous one,
                // so Run(0.1) steps about three or four frames of roughly 0.03 s each.
                Thread.Sleep(30);
                TimeSpan now = clock.Elapsed;
                player.Step((float)(now - lastFrame).TotalSeconds);
                lastFrame = now;
            }
            while (clock.Elapsed < until);
        }

        // Printed after a command when anything on screen changed, between commands when the open menus or popups did
        static void Print(bool afterCommand)
        {
            string screen = player.Screen();
            // Between commands only the first line of the screen is compared.
            if (afterCommand ? screen != lastScreen : screen.Split('\n')[0] != lastScreen.Split('\n')[0])
            {
                Console.WriteLine(screen);
            }
            // The screen is stored either way, so a change that was printed or skipped is not
            // reported again.
            lastScreen = screen;
        }
    }
}
