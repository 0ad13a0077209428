// Runs the game in this process as the host does: the host's scene builders and commands, unpaced,
// in a folder of its own holding a copy of the game's campaigns and levels.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play {
    static bool registered;

    public static string Root {
        get {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Bastion.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    // A fresh game folder with the data files, made the current directory.
    public static string Folder() {
        string folder = Path.Combine(Path.GetTempPath(), "bastion-" + Guid.NewGuid().ToString("N"));
        foreach (string data in new[] { "campaigns", "levels" })
            foreach (string file in Directory.GetFiles(Path.Combine(Root, data), "*", SearchOption.AllDirectories)) {
                string target = Path.Combine(folder, Path.GetRelativePath(Root, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        Directory.SetCurrentDirectory(folder);
        return folder;
    }

    public static void Load(string scene) {
        if (!registered) Scenes.Register();
        registered = true;
        Folder();
        Config.change_level_kind = Config.ChangeLevelKind.None;
        Config.current_singleplayer_level = 0;
        Config.campaign = null;
        Config.MouseSensetivity = 15f;
        DownloadManager.Clear();
        Engine.quit_requested = false;
        Engine.LoadScene(scene);
    }

    public static string Run(params string[] commands) {
        return string.Concat(commands.Select(c => Host.Run(c, false)));
    }

    public static GameLogic Logic { get { return (GameLogic)UnityEngine.Object.FindObjectOfType(typeof(GameLogic)); } }

    public static Bastion Own { get { return Logic.bastions[Logic.local_player.name]; } }

    public static int Control(string kind) { return Engine.gui.First(g => g.kind == kind).number; }

    public static bool Shows(string text) { return Engine.gui.Any(g => g.text == text); }
}
