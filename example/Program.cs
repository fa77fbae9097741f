// The host's part of the engine: it builds the scene that the engine would load (a "Stage Camera"
// with an AudioSource and the game's start class FlashLogo, a "Camera" with a Camera), runs the
// frames at 60 a second, and turns typed commands (one a line) into touches and keys.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;

static class Program
{
    const float FrameTime = 1f / 60;

    static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        GameObject stage = new GameObject("Stage Camera");
        stage.AddComponent<AudioSource>();
        stage.AddComponent<FlashLogo>();
        new GameObject("Camera").AddComponent<Camera>();

        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        float resume = 0;
        for (long frame = 1; !Engine.QuitRequested; frame++)
        {
            Engine.Step(FrameTime);
            Physics.Step();
            string command;
            if (Time.time >= resume)
            {
                if (lines.TryTake(out command))
                {
                    resume = Time.time + Run(command.Trim());
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
            }
            long ahead = (long)(frame * FrameTime * 1000) - clock.ElapsedMilliseconds;
            if (ahead > 0)
            {
                Thread.Sleep((int)ahead);
            }
        }
    }

    /// <summary>
    /// Runs one command and returns the seconds to let pass before the next.
    /// </summary>
    static float Run(string command)
    {
        string[] words = command.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return 0;
        }
        switch (words[0])
        {
            case "wait":
                return float.Parse(words[1], CultureInfo.InvariantCulture);
            case "click":
                Commands.Click(words[1]);
                break;
            case "type":
                Commands.Type(words[1], words.Length > 2 ? words[2] : string.Empty);
                break;
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                break;
            case "stick":
                Commands.Stick(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                break;
            case "focus":
                Engine.SetFocus(words[1] == "1");
                break;
            case "dump":
                Console.Write(Commands.Dump());
                break;
            default:
                Console.WriteLine("unknown command: " + command);
                break;
        }
        return 0;
    }
}
