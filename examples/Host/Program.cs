// Stand-in for the Unity player: loads scene 0, runs the frame loop at 30 frames a second, and is the
// input device and the screen: commands on stdin act as a player would, visible text goes to stdout.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using NorsaVio.Launcher;
using UnityEngine;
using UnityEngine.StandIn;

namespace NorsaVio.Host
{
    public static class Program
    {
        /// <summary>
        /// One frame at 30 frames a second, about 33.3 ms. Every engine frame gets this fixed
        /// delta, and wait turns seconds into a count of these frames.
        /// </summary>
        private const float FrameTime = 1f / 30;

        /// <summary>
        /// Fills in the web base, starts the stdin reader and builds scene 0. It then alternates
        /// queued commands and frames until a quit is requested, and ends the scenes.
        /// </summary>
        public static void Main()
        {
            if (string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("NORSAVIO_WEB_BASE")))
            {
                // The web content comes from the same local server stand-in as the socket.
                var host = new Uri(AppConfig.Config.Host);
                System.Environment.SetEnvironmentVariable("NORSAVIO_WEB_BASE", $"http://{host.Host}:{host.Port}");
            }
            var commands = new BlockingCollection<string>();
            // Console.ReadLine blocks, so stdin is read on a background thread that does not keep
            // the process alive, and lines reach the frame loop through the thread-safe queue.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Add(line);
                }
                // End of input queues a quit, so the run stops once stdin is closed.
                commands.Add("quit");
            }) { IsBackground = true }.Start();

            // Registers Build as the engine's scene builder; scene 0 is then built directly.
            Scenes.Install();
            Scenes.Build(0);
            var clock = Stopwatch.StartNew();
            while (!Engine.QuitWasRequested)
            {
                // TryTake never waits: every line queued so far runs before the next frame, and
                // with none the loop goes straight on.
                while (commands.TryTake(out var command))
                {
                    Run(command);
                }
                Frame(clock);
            }
            Engine.EndScenes();
        }

        /// <summary>
        /// Sleeps out what is left of the 33 ms slot, counted from the clock's last restart, which
        /// includes commands run since. For example, 10 ms spent gives a 23 ms sleep, and 40 ms
        /// gives none, with no catching up afterwards.
        /// </summary>
        private static void Frame(Stopwatch clock)
        {
            Engine.RunFrame(FrameTime);
            var wait = (int)(FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (wait > 0)
            {
                Thread.Sleep(wait);
            }
            clock.Restart();
        }

        // Runs one command line; false when its object or component is not found.
        public static bool Run(string command)
        {
            var line = command.Trim();
            // At most three words, so the last keeps its spaces: "type Chat hello there" gives
            // type, Chat and "hello there".
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            // A blank line does nothing and counts as done.
            if (words.Length == 0)
            {
                return true;
            }
            // A missing word reads as empty, and Number then throws on it through float.Parse. Key
            // names match in any case, so "key space" equals "key Space".
            string Arg(int i) => words.Length > i ? words[i] : "";
            float Number(int i) => float.Parse(Arg(i), CultureInfo.InvariantCulture);
            KeyCode Key() => (KeyCode)Enum.Parse(typeof(KeyCode), Arg(1), true);
            // Everything after the command word, spaces kept: "click Start Button" names "Start
            // Button", which is why click, press, axis and add use name rather than Arg(1).
            var name = line.Substring(words[0].Length).Trim();
            bool done = true;
            switch (words[0])
            {
                case "click": done = Engine.Click(name); break;
                case "press": done = Engine.PointerDown(name); break;
                case "clickat":
                    // Re-split into four so X and Y come apart; the object name must be one word
                    // here.
                    words = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
                    done = Engine.PointerClick(Arg(1), new Vector2(Number(2), Number(3)));
                    break;
                case "axis":
                    // The value is the last word; the axis name, which may hold spaces, stands before it.
                    var last = name.LastIndexOf(' ');
                    // For example, "axis Mouse X 0.5" gives name "Mouse X 0.5", axis "Mouse X" and
                    // value 0.5.
                    Engine.SetAxis(name.Substring(0, last).Trim(), float.Parse(name.Substring(last + 1), CultureInfo.InvariantCulture));
                    break;
                case "add":
                    // As a developer drops a script on a new object of the open scene in the editor.
                    var type = typeof(AppConfig).Assembly.GetTypes().FirstOrDefault(t => typeof(MonoBehaviour).IsAssignableFrom(t) && (t.Name == name || t.FullName == name));
                    // Only the assembly holding AppConfig is searched, and the first MonoBehaviour
                    // whose short or full name matches is used; the new object takes the type's
                    // short name.
                    done = type != null;
                    if (done)
                    {
                        new GameObject(type.Name, type);
                    }
                    break;
                case "type": done = Engine.Type(Arg(1), Arg(2)); break;
                // Anything but the exact word "off" turns the toggle on, and so does a missing
                // value.
                case "toggle": done = Engine.SetToggle(Arg(1), Arg(2) != "off"); break;
                case "slider": done = Engine.SetSlider(Arg(1), Number(2)); break;
                // Parsed as a number and truncated, so "2.7" selects index 2.
                case "dropdown": done = Engine.SetDropdown(Arg(1), (int)Number(2)); break;
                // X and Y are screen coordinates; a tap always counts as done.
                case "tap": Engine.Tap(new Vector2(Number(1), Number(2))); break;
                case "tapworld":
                    // X and Z lie on the ground plane y = 0 and are projected to the screen
                    // through the main camera; with no main camera the command reports not found.
                    var camera = Camera.main;
                    done = camera != null;
                    if (done)
                    {
                        Engine.Tap(camera.WorldToScreenPoint(new Vector3(Number(1), 0, Number(2))));
                    }
                    break;
                case "key": Engine.PressKey(Key()); break;
                case "hold": Engine.HoldKey(Key()); break;
                case "release": Engine.ReleaseKey(Key()); break;
                case "scroll": Engine.Scroll(Number(1)); break;
                case "wait":
                    // Frames run here, not in the main loop, so commands queued meanwhile wait
                    // until it ends. The count is seconds over the frame time, truncated, and a
                    // quit stops the wait early.
                    var clock = Stopwatch.StartNew();
                    for (var frames = (int)(Number(1) / FrameTime); frames > 0 && !Engine.QuitWasRequested; frames--)
                    {
                        Frame(clock);
                    }
                    break;
                case "screen": Console.WriteLine(Engine.DumpScreen()); break;
                case "quit": Application.Quit(); break;
                // An unknown command word prints the usage and still returns true.
                default: Console.WriteLine("commands: click|press NAME, type|toggle|slider|dropdown|axis NAME VALUE, clickat NAME X Y, add COMPONENT, tap X Y, tapworld X Z, key|hold|release NAME, scroll DELTA, wait SECONDS, screen, quit"); break;
            }
            if (!done)
            {
                // Echoes the line as it was received, before trimming.
                Console.WriteLine($"not found: {command}");
            }
            return done;
        }
    }
}
