// The start: loads the first scene, then takes typed commands on standard input, runs the frames of
// the engine stand-in and prints what a player would see.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Host {
    /// <summary>
    /// Measures real time for pacing. next_frame_ticks is the Stopwatch tick at which the next
    /// paced frame may start, and it is kept across commands so frames stay 0.02 s apart from one
    /// command to the next.
    /// </summary>
    static Stopwatch clock = Stopwatch.StartNew();
    static long next_frame_ticks;

    /// <summary>
    /// The first argument names the scene to load, MainMenu by default. The loop ends on the quit
    /// command, at the end of input, or once a script calls Application.Quit and sets
    /// quit_requested.
    /// </summary>
    public static int Main(string[] args) {
        Scenes.Register();
        Engine.LoadScene(args.Length > 0 ? args[0] : "MainMenu");
        // Prints what the scene's Awake calls logged while loading, before any command is read.
        Console.Write(TakeLog());
        string line;
        while (!Engine.quit_requested && (line = Console.ReadLine()) != null) {
            if (line.Trim() == "quit") break;
            Console.Write(Run(line, true));
            Console.Out.Flush();
        }
        return 0;
    }

    // Runs one command; frames are paced to real time when paced is set.
    public static string Run(string line, bool paced) {
        // The first word is the command and the trimmed rest is its argument. parts splits the
        // rest once more for set, so "set 3 hello world" gives control 3 and value "hello world".
        string[] words = line.Trim().Split(new[] { ' ' }, 2);
        string command = words[0], rest = words.Length > 1 ? words[1].Trim() : "";
        string[] parts = rest.Split(new[] { ' ' }, 2);
        float number;
        switch (command) {
            case "":
                return "";
            case "frames":
                Frames(int.Parse(rest), paced);
                break;
            case "wait":
                // Seconds become whole frames of FRAME_TIME: "wait 1.5" gives 1.5 / 0.02 = 75
                // frames. The invariant culture makes the decimal point a dot on every machine.
                Frames((int)Math.Round(float.Parse(rest, CultureInfo.InvariantCulture) / Engine.FRAME_TIME), paced);
                break;
            case "show":
                return TakeLog() + Show();
            case "objects":
                return TakeLog() + Objects(rest);
            case "click":
                // One frame follows so that OnGUI sees the caption; the engine drops it after that
                // frame's OnGUI, so a click lasts one frame.
                Engine.Click(rest);
                Frames(1, paced);
                break;
            case "set":
                Engine.Type(int.Parse(parts[0]), parts.Length > 1 ? parts[1] : "");
                Frames(1, paced);
                break;
            case "press":
                Engine.Press(rest);
                Frames(1, paced);
                break;
            case "hold":
            case "release":
                // Hold and release only change the held set and run no frame; the name stays down
                // in every later frame until it is released.
                Engine.Hold(rest, command == "hold");
                break;
            case "axis":
                // The value is taken after the last space so axis names may hold spaces: "axis
                // Mouse X 0.5" sets "Mouse X" to 0.5.
                int space = rest.LastIndexOf(' ');
                if (space < 0 || !float.TryParse(rest.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return "usage: axis NAME VALUE\n";
                Engine.SetAxis(rest.Substring(0, space), number);
                break;
            case "mouse":
                // The engine sends the mouse messages to this object in the next frame.
                GameObject target = GameObject.Find(rest);
                if (target == null) return "no object " + rest + "\n";
                Engine.Point(target);
                Frames(1, paced);
                break;
            default:
                return "unknown command " + command + "; commands: frames N, wait S, show, objects [TAG], click CAPTION, set N VALUE, press NAME, hold NAME, release NAME, axis NAME VALUE, mouse OBJECT, quit\n";
        }
        return TakeLog();
    }

    static void Frames(int count, bool paced) {
        // Stops early once a frame asks to quit, so no frames run after Application.Quit.
        for (int i = 0; i < count && !Engine.quit_requested; i++) {
            if (paced) {
                // If the planned frame time has already passed, as after a long wait for input, it
                // is raised to now, so late frames are not run in a burst to catch up.
                next_frame_ticks = Math.Max(next_frame_ticks, clock.ElapsedTicks);
                long wait_ms = (next_frame_ticks - clock.ElapsedTicks) * 1000 / Stopwatch.Frequency;
                if (wait_ms > 0) Thread.Sleep((int)wait_ms);
                // Adds one frame of ticks: with a Frequency of 10,000,000 ticks per second that is
                // 200,000 ticks.
                next_frame_ticks += (long)(Stopwatch.Frequency * Engine.FRAME_TIME);
            }
            Engine.Frame();
        }
    }

    // The log lines since the last command; a line repeated frame after frame is printed once with a count.
    static string TakeLog() {
        var text = new StringBuilder();
        // GroupBy joins equal lines wherever they occur, in the order of their first appearance:
        // "Log: a", "Log: b", "Log: a" give "Log: a (x2)" then "Log: b".
        foreach (var group in Engine.log.GroupBy(l => l))
            text.AppendLine(group.Count() > 1 ? group.Key + " (x" + group.Count() + ")" : group.Key);
        Engine.log.Clear();
        return text.ToString();
    }

    static string Show() {
        var text = new StringBuilder();
        text.AppendLine(string.Format(CultureInfo.InvariantCulture, "scene {0}, time {1:0.00}", Engine.scene_name, Time.time));
        // The view is the first enabled camera found among the scene's objects, so a disabled
        // cannon camera is passed over.
        Camera view = Engine.SceneObjects().SelectMany(g => g.transform.GetComponents<Camera>()).FirstOrDefault(c => c.enabled);
        if (view != null)
            text.AppendLine("camera at " + view.transform.position + " looking " + view.transform.TransformDirection(Vector3.forward));
        foreach (GuiItem item in Engine.gui) text.AppendLine(item.ToString());
        return text.ToString();
    }

    static string Objects(string tag) {
        var text = new StringBuilder();
        foreach (GameObject g in Engine.SceneObjects()) {
            Renderer r = g.renderer;
            // Lists objects that draw something or carry a tag, so untagged empty objects are left
            // out while the tagged build zones stay; a non-empty tag narrows the list to that tag.
            if ((r == null && g.tag == "Untagged") || (tag != "" && g.tag != tag)) continue;
            text.Append(g.name + " [" + g.tag + "] at " + g.transform.position + " turned " + g.transform.rotation);
            text.AppendLine(r == null ? "" : " renderer " + (r.enabled ? "on " : "off ") + r.material.color);
        }
        return text.ToString();
    }
}
