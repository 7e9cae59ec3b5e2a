/*
 * Tests drive a whole chess game through a Scene: they issue menu commands, click board squares,
 * step frames with Application.RunFrame, and check board state, menus, sound and console output.
 * The online tests act as the remote player over a loopback TCP connection, exchanging
 * length-prefixed byte messages. Tests run one at a time because they share global state:
 * BoardControl.Instance, Console.Out, environment variables and Application.isPlaying.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with its own Scene.
    /// </summary>
    Scene s = new Scene();

    /// <summary>
    /// Steps one zero-length frame before any test command, so the scene has run once.
    /// </summary>
    public GameTests() => Application.RunFrame(0);

    /// <summary>
    /// Maps a square name to the grid: the file letter minus 'a' is X and the rank digit minus '1'
    /// is Z, so "e4" gives [4, 3].
    /// </summary>
    static TileControl Tile(string square) => BoardControl.Instance.tileGrid[square[0] - 'a', square[1] - '1'];

    /// <summary>
    /// Each move is four characters, source then destination; "e2e4" clicks e2 and then e4.
    /// </summary>
    void Play(string moves) {
        foreach (string move in moves.Split(' ')) {
            s.Click(move.Substring(0, 2));
            s.Click(move.Substring(2));
        }
    }

    /// <summary>
    /// Names the highlighted squares in the order Cast walks the 2D array, first index slowest, so
    /// every square of file a comes before file b.
    /// </summary>
    static string Lit() => string.Join(" ", BoardControl.Instance.tileGrid.Cast<TileControl>()
        .Where(t => t.GetComponent<MeshRenderer>().enabled).Select(t => "" + (char)('a' + t.X) + (t.Z + 1)));

    /// <summary>
    /// Polls for up to 500 frames with a 10 ms pause each, about five seconds, then asserts, so a
    /// timeout fails the test.
    /// </summary>
    static void Until(Func<bool> done) {
        for (int i = 0; i < 500 && !done(); i++) {
            Application.RunFrame(0);
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

    static string Output(Action action) {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        // Restoring in finally keeps later tests writing to the real console even if the action
        // throws.
        try { action(); } finally { Console.SetOut(console); }
        return output.ToString();
    }

    [Fact]
    public void MenuButtonsShowTheirMenus() {
        // Each pair is a command and the menu index it must show; after "ingameoptions" two menus
        // are open, after the others only one.
        foreach (var (button, shown) in new[] { ("play", 1), ("main", 0), ("iap", 2), ("main", 0), ("options", 4), ("ingameoptions", 3) }) {
            s.Command(button);
            Assert.True(s.menus[shown].activeSelf);
            Assert.Equal(button == "ingameoptions" ? 2 : 1, s.menus.Count(m => m.activeSelf));
        }
        s.Command("close");
        Assert.False(s.canvas.activeSelf);
    }

    [Fact]
    public void MusicVolumeIsRestoredInTheNextRun() {
        s.Command("music 0.3");
        // A new Scene stands for the next run, so the volume must come from the stored setting.
        s = new Scene();
        Application.RunFrame(0);
        Assert.Equal(new[] { 0.3f, 0.3f, 0.3f }, new[] { s.music.volume, s.musicSlider.value, s.inGameMusicSlider.value });
    }

    [Fact]
    public void FXVolumeReachesEveryPieceAndLaterOnes() {
        s.Command("offline");
        s.Command("fx 0.4");
        Assert.Equal(0.4f, s.fxSlider.value);
        Assert.All(Object.FindObjectsOfType<Chessman>(), m => Assert.Equal(0.4f, m.GetComponent<AudioSource>().volume));
        s.Command("leave");
        s.Command("offline");
        Assert.All(Object.FindObjectsOfType<Chessman>(), m => Assert.Equal(0.4f, m.GetComponent<AudioSource>().volume));
    }

    [Fact]
    public void LeaderboardShowsReportedScores() {
        Social.ReportScore(7, "YOUR_WINS_ID", success => Assert.True(success));
        Assert.Contains("YOUR_WINS_ID: 7", Output(() => s.Command("leaderboard")));
    }

    [Fact]
    public void QuitEndsTheProgram() {
        s.Command("quit");
        Assert.False(Application.isPlaying);
        // isPlaying is static, so it is reset for the tests that follow.
        Application.isPlaying = true;
    }

    [Fact]
    public void OfflineGameSetsUpTheBoard() {
        s.Command("offline");
        Assert.False(s.canvas.activeSelf || s.countDown.gameObject.activeSelf);
        Assert.True(s.music.clip == s.soundsOfWar && s.music.isPlaying);
        Assert.Equal(32, Object.FindObjectsOfType<Chessman>().Length);
        Assert.Contains("8 r n b q k b n r\n7 p p p p p p p p\n", s.Screen());
        Assert.Contains("2 P P P P P P P P\n1 R N B Q K B N R\n", s.Screen());
        Assert.Equal(Side.White, BoardControl.Instance.SideTurn);
    }

    [Fact]
    public void OfflinePlayersTakeTurnsOnOneDevice() {
        s.Command("offline");
        s.Click("e2");
        Assert.Equal("e3 e4", Lit());
        Assert.Same(s.selectedMat, Tile("e2").Occupant.GetComponent<SkinnedMeshRenderer>().material);
        s.Click("e4");
        Assert.Equal(Side.Black, BoardControl.Instance.SideTurn);
        Assert.IsType<Pawn>(Tile("e4").Occupant);
        Application.RunFrame(0);
        // After one frame the pawn's z is 3, the Z index of rank 4.
        Assert.Equal(3f, Tile("e4").Occupant.transform.position.z);
        Pawn taken = (Pawn)Tile("d7").Occupant;
        Play("d7d5 e4d5");
        // The reference taken from d7 must now compare equal to null, since e4d5 captured that
        // pawn.
        Assert.True(taken == null && Tile("d5").Occupant.side == Side.White);
        Assert.True(Tile("d5").Occupant.GetComponent<AudioSource>().isPlaying);
        s.Click("b8");
        // e5 is not a knight move from b8, so the highlights clear; Black still has the turn and
        // plays a7a6 next.
        s.Click("e5");
        Assert.Equal("", Lit());
        // The white pawn goes d5, d6, takes on c7 and then on b8, where it must become a Queen.
        Play("a7a6 d5d6 a6a5 d6c7 a5a4 c7b8");
        Assert.IsType<Queen>(Tile("b8").Occupant);
        Assert.Equal(Side.White, Tile("b8").Occupant.side);
    }

    [Fact]
    public void PiecesMoveByTheirRules() {
        s.Command("offline");
        Play("e2e4 d7d5 e4d5");
        string Moves(string square) => string.Join(" ", Tile(square).Occupant.PossibleMove().Select(t => "" + (char)('a' + t.X) + (t.Z + 1)).OrderBy(m => m));
        // With the d-pawns exchanged, the black queen reaches d7, d6 and d5, the last a capture of
        // the white pawn.
        Assert.Equal("d5 d6 d7", Moves("d8"));
        Assert.Equal("a6 b5 c4 d3 e2", Moves("f1"));
        Assert.Equal("e2 f3 h3", Moves("g1"));
        Assert.Equal("a6 c6 d7", Moves("b8"));
        Assert.Equal("d7", Moves("e8"));
        Assert.Equal("", Moves("a1"));
        Assert.Equal("d6", Moves("d5"));
    }

    [Fact]
    public void QuitButtonReturnsToTheMainMenu() {
        s.Command("offline");
        s.Command("leave");
        Assert.True(BoardControl.Instance.tileGrid == null && s.canvas.activeSelf);
        Assert.Empty(Object.FindObjectsOfType<PlayerSingle>());
        Assert.Empty(Object.FindObjectsOfType<TileControl>());
        Assert.True(s.music.clip == s.menuMusic);
    }

    // The test plays the opponent: it waits where the game looks for a quick game and answers as the other copy.
    (BinaryReader, BinaryWriter) Opponent(string id) {
        // Port 0 lets the system choose a free port, which the game reads from PLAYGAMES_PORT.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Environment.SetEnvironmentVariable("PLAYGAMES_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
        Environment.SetEnvironmentVariable("PLAYGAMES_NAME", "Me");
        s.Command("online");
        NetworkStream stream = listener.AcceptTcpClient().GetStream();
        listener.Stop();
        BinaryReader reader = new BinaryReader(stream);
        BinaryWriter writer = new BinaryWriter(stream);
        // The game sends two strings first; the reply gives the opponent's id and the name
        // "Rival".
        reader.ReadString();
        reader.ReadString();
        writer.Write(id);
        writer.Write("Rival");
        Until(() => BoardControl.Instance.tileGrid != null);
        return (reader, writer);
    }

    /// <summary>
    /// A message is an Int32 length followed by that many bytes; Received reads the same framing
    /// and joins the bytes with commas.
    /// </summary>
    static void Send(BinaryWriter writer, params byte[] message) {
        writer.Write(message.Length);
        writer.Write(message);
    }

    static string Received(BinaryReader reader) => string.Join(",", reader.ReadBytes(reader.ReadInt32()));

    [Fact]
    public void OnlineMovesReachTheOtherDevice() {
        var (reader, writer) = Opponent("z");
        Assert.False(s.canvas.activeSelf);
        Assert.Equal(Side.White, Object.FindObjectsOfType<Player>().Single().Side);
        Play("e2e4");
        // e2e4 arrives as 0, then destination X=4 Z=3, then source X=4 Z=1; the reply 0,3,4,3,6
        // moves d7 to d5 the same way.
        Assert.Equal("0,4,3,4,1", Received(reader));
        Send(writer, 0, 3, 4, 3, 6);
        Until(() => Tile("d5").Occupant is Pawn);
        Assert.Equal(Side.White, BoardControl.Instance.SideTurn);
    }

    [Fact]
    public void TimerPassesTheTurnOnBothDevices() {
        var (reader, writer) = Opponent("z");
        // Sixteen one-second frames run out the turn timer, which sends message "1" and passes the
        // turn to Black.
        for (int i = 0; i < 16; i++) Application.RunFrame(1);
        Assert.Equal("1", Received(reader));
        Assert.Equal(Side.Black, BoardControl.Instance.SideTurn);
        Send(writer, 1);
        Until(() => BoardControl.Instance.SideTurn == Side.White);
    }

    [Fact]
    public void CapturingTheKingWins() {
        var (reader, writer) = Opponent("z");
        Play("a2a3");
        // Black's king goes from e8 (4,7) to f3 (5,2), so White's pawn takes it with e2f3.
        Send(writer, 0, 5, 2, 4, 7);
        Until(() => BoardControl.Instance.SideTurn == Side.White);
        Play("e2f3");
        Assert.True(GoogleNetworkManager.instance.EndGame);
        Assert.Equal("CONGRATULATIONS Me, YOU'VE WON!", s.endText.text);
        Assert.Equal("MAIN MENU", s.quitText.text);
        string board = Output(() => s.Command("leaderboard"));
        Assert.Contains("YOUR_WINS_ID: " + s.consoleText.text, board);
        Assert.DoesNotContain("FULL_GAME_WINS", board);
    }

    [Fact]
    public void LosingShowsAnAdEveryThirdTimeAndQuitLeaves() {
        // With id "0" the opponent moves first, and its move from d1 (3,0) to e8 (4,7) takes the
        // local player's king.
        var (reader, writer) = Opponent("0");
        ulong losses = 0;
        PlayGamesPlatform.Instance.Events.FetchEvent(DataSource.ReadNetworkOnly, "YOUR_LOSSES_ID", (status, e) => losses = e.CurrentCount);
        // Brings the loss count to one below a multiple of three: with 4 losses it adds 1 to make
        // 5, so this game's loss makes 6 and an ad is shown.
        PlayGamesPlatform.Instance.Events.IncrementEvent("YOUR_LOSSES_ID", (uint)(2 - losses % 3));
        // With a full game set, the loss goes to the full-game losses board.
        GoogleNetworkManager.instance.HasFullGame = true;
        Send(writer, 0, 4, 7, 3, 0);
        string shown = Output(() => Until(() => GoogleNetworkManager.instance.EndGame));
        Assert.Contains("an ad is shown", shown);
        Assert.Equal("BETTER LUCK NEXT TIME Me, YOU'VE BEEN DEFEATED BY Rival", s.endText.text);
        Assert.Contains("YOUR_FULL_GAME_LOSSES_ID", Output(() => s.Command("leaderboard")));
        s.Command("leave");
        Assert.True(BoardControl.Instance.tileGrid == null && s.canvas.activeSelf);
        Assert.Empty(Object.FindObjectsOfType<Player>());
        // Leaving closes the connection, so reading from it reaches the end of the stream.
        Assert.Throws<EndOfStreamException>(() => reader.ReadInt32());
    }

    [Fact]
    public void LanJoinHostsWhenNoneAnswersElseConnects() {
        s.Command("join");
        bool Listening() {
            // Probes the LAN port by connecting; a refused connection means no host yet.
            try { new TcpClient().Connect(IPAddress.Loopback, 7777); return true; } catch (SocketException) { return false; }
        }
        Assert.Contains("Started Host", Output(() => Until(Listening)));
        Assert.True(s.canvas.activeSelf);
        // A second manager joins the host that the first one started, and its menu panel hides
        // once connected.
        NetworkManager_Custom second = new GameObject("Second").AddComponent<NetworkManager_Custom>();
        second.menuPanel = new GameObject("SecondMenu");
        second.JoinGame();
        Until(() => !second.menuPanel.activeSelf);
    }
}
