// C1, C2 (JOBS.md): co-op between real processes of the program, started with the -net... flags, read from the
// bots' status lines and typed commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// One running program: commands go to it while it runs (a network session runs frames in real time), and
    /// its lines are read as they come.
    /// </summary>
    internal sealed class Peer : IDisposable
    {
        private const double Patience = 60;
        private readonly Process process;
        private readonly List<(DateTime At, string Line)> lines = new List<(DateTime, string)>();

        public Peer(params string[] args) : this(null, args) { }

        public Peer((string, string)[] environment, params string[] args)
        {
            process = HostRun.Start(HostRun.NewDataDir(), environment, args);
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null) lock (lines) lines.Add((DateTime.UtcNow, e.Data));
            };
            process.BeginOutputReadLine();
        }

        /// <summary>The number of lines read so far: later waits can start from here.</summary>
        public int Mark
        {
            get { lock (lines) return lines.Count; }
        }

        public void Send(params string[] commands)
        {
            foreach (string command in commands) process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }

        /// <summary>The first line from <paramref name="from"/> on that matches, waited for.</summary>
        public Match Await(string pattern, int from = 0) => Await(pattern, from, out _);

        public Match Await(string pattern, int from, out DateTime at)
        {
            var regex = new Regex(pattern);
            DateTime end = DateTime.UtcNow.AddSeconds(Patience);
            for (int next = from; ; Thread.Sleep(50))
            {
                lock (lines)
                {
                    for (; next < lines.Count; next++)
                    {
                        Match match = regex.Match(lines[next].Line);
                        if (!match.Success) continue;
                        at = lines[next].At;
                        return match;
                    }
                }
                if (DateTime.UtcNow > end || process.HasExited) throw new Xunit.Sdk.XunitException($"No line /{pattern}/; the last lines:\n{Tail()}");
            }
        }

        /// <summary>Runs the command again and again until a line it prints matches.</summary>
        public Match Poll(string command, string pattern, Func<Match, bool> accept = null)
        {
            var regex = new Regex(pattern);
            DateTime end = DateTime.UtcNow.AddSeconds(Patience);
            while (true)
            {
                int mark = Mark;
                Send(command);
                Thread.Sleep(300);
                lock (lines)
                {
                    Match match = lines.Skip(mark).Select(l => regex.Match(l.Line))
                        .FirstOrDefault(m => m.Success && (accept == null || accept(m)));
                    if (match != null) return match;
                }
                if (DateTime.UtcNow > end || process.HasExited) throw new Xunit.Sdk.XunitException($"No line /{pattern}/ after `{command}`; the last lines:\n{Tail()}");
            }
        }

        /// <summary>What the commands print, once it is all there (an unknown command's answer marks the end).</summary>
        public string Run(params string[] commands)
        {
            int mark = Mark;
            string end = "end-" + Guid.NewGuid().ToString("N");
            Send(commands);
            Send(end);
            Await(Regex.Escape(end), mark);
            lock (lines) return string.Join("\n", lines.Skip(mark).Select(l => l.Line));
        }

        /// <summary>Ends the input, so the program quits, and waits for it.</summary>
        public void Quit()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(10000)) process.Kill(true);
        }

        private string Tail()
        {
            lock (lines) return string.Join("\n", lines.Skip(Math.Max(0, lines.Count - 30)).Select(l => l.Line));
        }

        public void Dispose()
        {
            if (process.HasExited) return;
            try { Quit(); }
            catch (IOException) { process.Kill(true); }
        }

        /// <summary>A loopback port that is free now.</summary>
        public static string FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>A value of a bot status line ("kasa=120" → "120").</summary>
        public static string Field(Match line, string name) => Regex.Match(line.Result("$_"), $@"\b{name}=(\S+)").Groups[1].Value;

        public static int Number(Match line, string name) => int.Parse(Field(line, name), CultureInfo.InvariantCulture);
    }

    public class CoopTests
    {
        private const string Host = @"\[NetBot\] HOST .*";
        private const string Client = @"\[NetBot\] ISTEMCI .*";

        [Fact]
        public void C1_DirectPeersShareOneBattle()
        {
            string port = Peer.FreePort();
            using var host = new Peer("-netHost", port, "-netBot", "-netName", "A");
            using var client = new Peer("-netJoin", "127.0.0.1", port, "-netBot", "-netName", "B", "-netDie", "1");

            // They meet and start by themselves; the client asks the host for the first wave.
            client.Poll("screen", "^HUD/Hud/Wave: Hazırlan");
            client.Send("press g");

            // The client dies (-netDie 1) in wave 1 and watches the host's player, shots and all.
            client.Await(@"\[NetBot\] öldü");
            float hostX = X(client.Poll("objects Oyuncu_0", @"^Oyuncu_0 \((-?[\d.]+),"));
            client.Poll("objects Main Camera", @"^Main Camera \((-?[\d.]+),", m => Math.Abs(X(m) - hostX) < 0.2f);
            client.Poll("objects Bullet", @"^Bullet\(Clone\)");

            // The scoreboard, while its key is held.
            client.Send("key tab down");
            client.Poll("screen", @"NetScoreboard/Board/Row/Text: B  <color=#9E9E9E>\(sen\)</color>  <color=#9E9E9E>· ÖLÜ</color>$");
            Assert.Contains("NetScoreboard/Board/Row/Text: A\n", client.Run("screen"));
            client.Send("key tab up");
            Assert.DoesNotContain("NetScoreboard", client.Run("wait 0.1", "screen"));

            // Wave 1 over: the client is back on its feet, and both show one wave, one wallet, the same kills.
            Match hostBreak = host.Await(Host + "dalga=1 mola=True");
            // A client line from a moment later, when the host's wave end has surely reached it.
            Thread.Sleep(500);
            Match clientBreak = client.Await(Client + "dalga=1 mola=True .*can=100", client.Mark);
            foreach (Match line in new[] { clientBreak, hostBreak })
            {
                Assert.Equal("2", Peer.Field(line, "oyuncu"));
                Assert.Equal("1", Peer.Field(line, "vekil"));
                Assert.Equal("0:A,1:B", Peer.Field(line, "adlar"));
            }
            Assert.True(Peer.Number(hostBreak, "ölüm") > 0);
            Assert.Equal(Peer.Field(hostBreak, "ölüm"), Peer.Field(clientBreak, "ölüm"));
            Assert.Equal(Peer.Field(hostBreak, "kasa"), Peer.Field(clientBreak, "kasa"));

            // Wave 2: each bot puts 5000 into the shared wallet and builds a turret and a soldier; each side
            // shows its own and the other's.
            int hostWave2 = host.Mark, clientWave2 = client.Mark;
            client.Send("press g");
            Match hostBuilt = host.Await(Host + "dalga=2 .*taret=2 asker=2", hostWave2);
            client.Await(Client + "dalga=2 .*taret=2 asker=2", clientWave2);
            Assert.True(Peer.Number(hostBuilt, "kasa") > 8000, hostBuilt.Result("$_"));

            // The client leaves by the pause menu; the host plays on alone.
            int left = host.Mark;
            client.Send("press escape", "button ANA MENÜ");
            client.Poll("wait 0.1\nscreen", "^Menu/Entries/Multiplayer/Label: ÇOK OYUNCULU$");
            host.Await(Host + "oyuncu=1 .*vekil=0 .*adlar=0:A$", left);
        }

        [Fact]
        public void C1_AllDeadIsGameOverForAll()
        {
            string port = Peer.FreePort();
            using var host = new Peer("-netHost", port, "-netBot", "-netDie", "1");
            using var client = new Peer("-netJoin", "127.0.0.1", port, "-netBot", "-netDie", "1");
            client.Poll("screen", "^HUD/Hud/Wave: Hazırlan");
            client.Send("press g");
            foreach (Peer peer in new[] { host, client })
                peer.Poll("screen", "^HUD/GameOver/Panel/Reason: Herkes öldü$");
        }

        [Fact]
        public void C2_RelayFlagsThreePlayersMapDelayAndShots()
        {
            string lobbyShot = Path.Combine(HostRun.NewDataDir(), "lobby.txt");
            string gameShot = Path.Combine(HostRun.NewDataDir(), "game.txt");
            using var host = new Peer("-netRelayHost", "-netBot", "-netName", "A", "-netPlayers", "3", "-netMap", "1",
                "-netBoard", "-netShot", lobbyShot, "-netGameShot", gameShot, "1");
            string code = host.Await(@"^\[NetBot\] DAVET_KODU=([A-Z0-9]+)$").Groups[1].Value;
            using var first = new Peer("-netRelayJoin", code, "-netBot", "-netName", "B");
            // The lobby as it stands after three seconds (the third player comes after it, so the room is still open).
            Assert.Contains("Lobby/Room/Text: " + code, ReadWhenWritten(lobbyShot));
            using var late = new Peer("-netRelayJoin", code, "-netBot", "-netName", "C", "-netLoadDelay", "3");

            // The game starts only with the third player; the late one loads its map three seconds after the
            // others, and all wait for it.
            first.Await(Client, 0, out DateTime firstAt);
            late.Await(Client, 0, out DateTime lateAt);
            Assert.True((lateAt - firstAt).TotalSeconds > 2, $"{firstAt:T} {lateAt:T}");
            foreach (Peer peer in new[] { host, first, late })
            {
                Match line = peer.Await(@"\[NetBot\] .*oyuncu=3 hız=1 .*vekil=2 .*adlar=0:A,1:B,2:C$");
                Assert.Equal("0", Peer.Field(line, "dalga"));
                // -netMap 1: METRO.
                Assert.Contains("Front BATI RAYLARI", peer.Run("objects Front"));
            }

            // The battle after one second, with the board shown.
            string game = ReadWhenWritten(gameShot);
            Assert.Contains("NetScoreboard/Board/Text: SKOR TABLOSU", game);
            Assert.Contains("NetScoreboard/Board/Row/Text: A  <color=#9E9E9E>(sen)</color>", game);
        }

        [Fact]
        public void C2_DirectHostOnATakenPortSaysSoAndKeepsNoSession()
        {
            string port = Peer.FreePort();
            using var first = new Peer("-netHost", port);
            first.Run("wait 0.1");
            string second = HostRun.Run("wait 0.1\nobjects Net\n", null, "-netHost", port);
            Assert.Contains("[NetBot] BAGLANTI_HATASI Oda başlatılamadı.", second);
            Assert.DoesNotContain("NetSession", second);
        }

        [Fact]
        public void C1_APeerLoadedAfterTheGateTimedOutStillPlays()
        {
            // The host stops waiting after 90 s and plays on; the client, loaded a second later, is let in then.
            string port = Peer.FreePort();
            using var host = new Peer("-netHost", port, "-netBot");
            using var client = new Peer("-netJoin", "127.0.0.1", port, "-netBot", "-netLoadDelay", "91");
            Thread.Sleep(TimeSpan.FromSeconds(60));
            client.Await(Client + "hız=1 ");
        }

        private static float X(Match position) => float.Parse(position.Groups[1].Value, CultureInfo.InvariantCulture);

        private static string ReadWhenWritten(string path)
        {
            for (int i = 0; i < 100 && !File.Exists(path); i++) Thread.Sleep(100);
            return File.ReadAllText(path);
        }
    }
}
