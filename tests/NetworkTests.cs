// Two players: a server and a client, two host processes on this machine fed commands, play one match.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

public class NetworkTests {
    /// <summary>
    /// Peer is one host process, started in its own fresh game folder and driven through its
    /// standard input and output.
    /// </summary>
    class Peer : IDisposable {
        Process process;
        StringBuilder output = new StringBuilder();

        public Peer() {
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"") {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false, WorkingDirectory = Play.Folder()
            };
            process = Process.Start(start);
            // Output lines arrive on another thread while Take runs on the test thread, so both
            // lock the same builder.
            process.OutputDataReceived += (sender, line) => { lock (output) output.AppendLine(line.Data); };
            process.BeginOutputReadLine();
        }

        public void Send(params string[] commands) {
            foreach (string command in commands) process.StandardInput.WriteLine(command);
        }

        // Everything printed since the last call.
        public string Take() {
            lock (output) {
                string text = output.ToString();
                output.Clear();
                return text;
            }
        }

        public void Dispose() {
            if (!process.HasExited) process.Kill();
        }
    }

    // Both run frames until the condition holds on what each has printed, for 30 seconds at most.
    static void Until(Peer server, Peer client, Func<string, string, bool> done) {
        string s = "", c = "";
        // Sixty rounds of half a second give the 30 seconds. Each round has both hosts run a
        // quarter second of frames, then print the screen and their cube objects.
        for (int i = 0; i < 60 && !done(s, c); i++) {
            server.Send("wait 0.25", "show", "objects cube");
            client.Send("wait 0.25", "show", "objects cube");
            Thread.Sleep(500);
            s = server.Take();
            c = client.Take();
        }
        // On timeout, the failure message carries the last output of both peers.
        Assert.True(done(s, c), "server:\n" + s + "\nclient:\n" + c);
    }

    static int Cubes(string objects, bool near_side) {
        // A cube line holding ", -9.0)" counts for near_side true, and any other cube line counts
        // for false.
        return objects.Split('\n').Count(l => l.Contains("[cube]") && l.Contains(", -9.0)") == near_side);
    }

    [Fact]
    public void ServerAndClientReachTheEditorAndSeeEachOthersBlocks() {
        using (var server = new Peer())
        using (var client = new Peer()) {
            // The server's port is in field 4 and the client's in field 1, and both must be given
            // the same port, 7433.
            server.Send("mouse Multiplayer", "click Create Server", "set 4 7433", "click Start Server");
            client.Send("mouse Multiplayer", "click Join Game", "set 1 7433");
            Until(server, client, (s, c) => s.Contains("Waiting for players..."));
            client.Send("click Connect");
            // Each peer shows an Ok button once the connection is made.
            Until(server, client, (s, c) => s.Contains("[0] button \"Ok\"") && c.Contains("[0] button \"Ok\""));
            server.Send("click Ok");
            client.Send("click Ok");
            Until(server, client, (s, c) => s.Contains("You (Server)") && c.Contains("You (Client)") && s.Contains("Editor Mode") && c.Contains("Editor Mode"));
            server.Send("press Fire1");
            client.Send("press Fire1");
            // Each peer must see one cube on each side, its own block and the other's.
            Until(server, client, (s, c) => Cubes(s, true) == 1 && Cubes(s, false) == 1 && Cubes(c, true) == 1 && Cubes(c, false) == 1);
        }
    }
}
