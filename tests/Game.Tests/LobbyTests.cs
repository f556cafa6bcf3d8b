// L2-L5 (JOBS.md): the Multiplayer panel of the main menu, between real processes of the program, by typed
// commands as players would use it.
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class LobbyTests
    {
        private const string Lobby = "Menu/MultiplayerPanel/Lobby/";
        private const string Host = "  <color=#9E9E9E>(oda sahibi)</color>";
        private const string You = "  <color=#9E9E9E>(sen)</color>";
        // Without a session the program runs frames only when told: a closed session's reason shows after some.
        private const string Frame = "wait 0.1\n";

        /// <summary>Opens a room from the panel with the given choices and returns its invite code.</summary>
        private static string OpenRoom(Peer host, params string[] choices)
        {
            host.Send("button ÇOK OYUNCULU");
            host.Send(choices);
            host.Send("button ODA AÇ");
            return host.Poll("screen", "^" + Lobby + "Room/Text: ([A-Z0-9]{6})$").Groups[1].Value;
        }

        private static void JoinRoom(Peer player, string code)
        {
            player.Send("button ÇOK OYUNCULU", "type InputField " + code, "button KODLA KATIL");
        }

        [Fact]
        public void L2_L4_L5_HostJoinStartAndLoseTheRoom()
        {
            using var host = new Peer();
            using var guest = new Peer();
            // Normal mode opens every map: the map row steps from ŞEHİR to METRO, difficulty from NORMAL to KABUS.
            string code = OpenRoom(host, "button NORMAL MOD", "button HARİTA: ŞEHİR", "button ZORLUK: NORMAL");
            host.Send("type InputField Ali");
            // The code is typed as a friend would read it out, in lower case.
            JoinRoom(guest, code.ToLowerInvariant());
            guest.Poll("screen", "^" + Lobby + "Room/Text: " + code + "$");
            guest.Send("type InputField Bora");

            host.Poll("screen", "^" + Regex.Escape(Lobby + "Room/Text: • Ali" + Host + You + " | • Bora | ") + "$");
            Assert.Contains(Lobby + "Room/Text: 2/4 oyuncu · METRO · KABUS", host.Run("screen"));
            guest.Poll("screen", "^" + Regex.Escape(Lobby + "Room/Text: • Ali" + Host + " | • Bora" + You + " | ") + "$");
            string guestScreen = guest.Run("screen");
            Assert.Contains(Lobby + "Room/Text: Oda sahibinin başlatması bekleniyor...", guestScreen);
            Assert.DoesNotContain("Text: BAŞLAT\n", guestScreen);

            // The guest leaves and comes back (the field still holds the code).
            guest.Send("button ODADAN AYRIL");
            host.Poll("screen", "^" + Lobby + "Room/Text: 1/4 oyuncu");
            Assert.Contains(Lobby + "Idle/Mode/Button/Text: KODLA KATIL", guest.Run("wait 0.1", "screen"));
            guest.Send("button KODLA KATIL");
            host.Poll("screen", "^" + Lobby + "Room/Text: 2/4 oyuncu");

            // Start: both load METRO.
            host.Send("button BAŞLAT");
            foreach (Peer peer in new[] { host, guest })
                peer.Poll("objects Front", "^Front BATI RAYLARI ");

            // The host goes: the guest is back in the menu's lobby with the reason.
            host.Quit();
            guest.Poll(Frame + "screen", "^" + Lobby + "Text: Oda ile bağlantı koptu\\.$");
        }

        [Fact]
        public void L3_RefusalsAreShown()
        {
            using var host = new Peer();
            string code = OpenRoom(host, "button HİKAYE MODU");

            using var stranger = new Peer();
            JoinRoom(stranger, "ZZZZZZ");
            using var oldBuild = new Peer(new[] { ("GAME_VERSION", "0.9") });
            JoinRoom(oldBuild, code);
            oldBuild.Poll(Frame + "screen", "^" + Lobby + @"Text: Sürümler farklı \(oda 1.0, sen 0.9\).$");
            // Three more by the command line make four with the host.
            using var second = new Peer("-netRelayJoin", code);
            using var third = new Peer("-netRelayJoin", code);
            using var fourth = new Peer("-netRelayJoin", code);
            host.Poll("screen", "^" + Lobby + "Room/Text: 4/4 oyuncu");
            using var fifth = new Peer();
            JoinRoom(fifth, code);

            stranger.Poll(Frame + "screen", "^" + Lobby + "Text: Odaya katılınamadı. Kodu kontrol et.$");
            fifth.Poll(Frame + "screen", "^" + Lobby + "Text: Oda dolu.$");

            // Once the game has started nobody gets in, full or not.
            host.Run("button BAŞLAT");
            fifth.Send("button KODLA KATIL");
            fifth.Poll(Frame + "screen", "^" + Lobby + "Text: Oyun başlamış, odaya katılınamıyor.$");
        }
    }
}
