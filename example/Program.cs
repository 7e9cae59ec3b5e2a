// The start: a console host doing Unity's part. It builds the scene, runs frames in real time,
// turns typed lines into the user's input and prints the screen when it changes.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the scene by hand in the order a loaded scene gives. Plain UI objects come first, then
/// each manager with its inspector references already in place, and the references that Command and
/// Screen need are kept.
/// </summary>
public class Scene {
    public GameObject canvas;
    public GameObject[] menus;
    public Slider musicSlider, fxSlider, inGameMusicSlider, inGameFXSlider;
    public AudioSource music;
    public AudioClip soundsOfWar = new AudioClip(), menuMusic = new AudioClip();
    public Button quitBtn;
    public Text countDown, quitText, endText, consoleText;
    public Material selectedMat = new Material();
    public MenuManager menu;
    public OfflineManager offline;
    public GoogleNetworkManager online;
    public NetworkManager_Custom lan;

    public Scene() {
        // Destroys every object left from an earlier Scene, so the object list holds only what
        // this constructor adds.
        foreach (GameObject old in Object.FindObjectsOfType<GameObject>()) Object.Destroy(old);
        canvas = new GameObject("MenuCanvas");
        // Rays from the camera start at the camera's height, and 10 keeps that origin above the
        // tiles, which sit at height 0.
        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(3.5f, 10, 3.5f);
        menus = new[] { "Main", "Play", "IAP", "InGameOptions", "Options" }.Select(n => new GameObject(n)).ToArray();
        // Only Main starts active, as the first menu shown.
        for (int i = 1; i < menus.Length; i++) menus[i].SetActive(false);
        Slider[] sliders = new[] { "MusicSlider", "FXSlider", "InGameMusicSlider", "InGameFXSlider" }.Select(n => Ui<Slider>(n)).ToArray();
        // Every slider starts at full volume, 1.
        foreach (Slider s in sliders) s.value = 1;
        (musicSlider, fxSlider, inGameMusicSlider, inGameFXSlider) = (sliders[0], sliders[1], sliders[2], sliders[3]);
        music = Ui<AudioSource>("Music");
        music.clip = menuMusic;
        music.Play();
        quitBtn = Ui<Button>("QuitButton");
        quitText = Ui<Text>("QuitButtonText");
        quitText.text = "QUIT";
        countDown = Ui<Text>("CountDown");
        endText = Ui<Text>("EndGameText");
        consoleText = Ui<Text>("ConsoleText");

        // BoardControl is added first, so its Awake sets BoardControl.Instance before any later
        // component wakes.
        Add<BoardControl>();
        offline = Add<OfflineManager>("menuCanvas", canvas, "playerPrefab", Prefab<PlayerSingle>(), "ambientAudio", music,
            "soundsOfWar", soundsOfWar, "menuMusic", menuMusic, "quitBtn", quitBtn, "countDownTxt", countDown);
        online = Add<GoogleNetworkManager>("menuCanvas", canvas, "playerPrefab", Prefab<Player>(), "quitBtn", quitBtn, "QuitBtnText", quitText,
            "CountDownText", countDown, "EndGameText", endText, "ConsoleText", consoleText, "AdManager", Ui<AdManager>("AdManager"));
        menu = Add<MenuManager>("menus", menus, "menuCanvas", canvas, "musicSlider", musicSlider, "fxSlider", fxSlider, "inGameMusicSlider", inGameMusicSlider,
            "inGameFXSlider", inGameFXSlider, "musicSource", music);
        lan = Add<NetworkManager_Custom>("menuPanel", canvas);
    }

    static T Ui<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    // The scene's references are set before Awake, as when a scene loads.
    static T Add<T>(params object[] fields) where T : MonoBehaviour {
        GameObject go = new GameObject(typeof(T).Name);
        // While the object is inactive, adding a component wakes nothing, so Awake runs only at
        // SetActive(true), after every field is set.
        go.SetActive(false);
        T c = go.AddComponent<T>();
        // fields holds name and value pairs: Add<MenuManager>("menus", menus, ...) sets the menus
        // field first. A name with no matching field, public or private, makes GetField return
        // null and SetValue throw.
        for (int i = 0; i < fields.Length; i += 2) {
            typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(c, fields[i + 1]);
        }
        go.SetActive(true);
        return c;
    }

    GameObject Prefab<T>() where T : Component {
        // Passing true keeps the prefab out of the scene, so it never wakes or updates; only
        // copies made from it do.
        GameObject prefab = new GameObject(typeof(T).Name, true);
        // The component's private selectedMat gets the scene's one Material, so Square can spot a
        // selected piece by comparing against that same reference.
        typeof(T).GetField("selectedMat", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(prefab.AddComponent<T>(), selectedMat);
        return prefab;
    }

    public void Click(string square) {
        // Files a to h become x 0 to 7 and ranks 1 to 8 become y 0 to 7, so "e2" gives (4, 1, 0).
        Input.mousePosition = new Vector3(square[0] - 'a', square[1] - '1', 0);
        // Press and release fall in separate frames, because Input.EndFrame clears both flags
        // after each frame. Frames of 0 seconds leave the clock, and so any waiting coroutine,
        // where it was.
        Input.SetMouseButton(true);
        Application.RunFrame(0);
        Input.SetMouseButton(false);
        Application.RunFrame(0);
    }

    public void Command(string line) {
        // The first word picks the action; a blank line gives null and, like an unknown word,
        // prints the help text.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Slider slider = null;
        switch (words.FirstOrDefault()) {
            case "main": menu.MainMenu(); break;
            case "play": menu.PlayMenu(); break;
            case "iap": menu.IAPMenu(); break;
            case "options": menu.OptionsMenu(); break;
            case "ingameoptions": menu.InGameOptionsMenu(); break;
            case "close": menu.CloseMenu(); break;
            case "leaderboard": menu.LaunchLeaderboard(); break;
            case "quit": menu.Quit(); break;
            case "music":
                // While the menu canvas is shown the menu slider moves, otherwise the in-game one.
                // The value is parsed with the invariant culture, so "0.5" reads the same on every
                // machine.
                slider = canvas.activeSelf ? musicSlider : inGameMusicSlider;
                slider.value = float.Parse(words[1], CultureInfo.InvariantCulture);
                menu.MusicVolumeChange(slider);
                break;
            case "fx":
                slider = canvas.activeSelf ? fxSlider : inGameFXSlider;
                slider.value = float.Parse(words[1], CultureInfo.InvariantCulture);
                menu.FXVolumeChange(slider);
                break;
            case "offline": offline.SetupGame(); break;
            case "online": online.StartQuickGame(); break;
            case "join": lan.JoinGame(); break;
            case "host": lan.Host(); break;
            case "click": Click(words[1]); break;
            // Invokes every listener on the quit button, as a press would; GoogleNetworkManager's
            // LeaveGame is one of them.
            case "leave": quitBtn.onClick.Invoke(); break;
            default:
                Console.WriteLine("buttons: main play iap options ingameoptions close leaderboard quit offline online join host leave;"
                    + " sliders: music <0-1>, fx <0-1>; board: click <square>, as in click e2");
                break;
        }
    }

    public string Screen() {
        // The first line always appears: the canvas state, the names of the active menus, the
        // music volume read from the AudioSource and the fx volume read from the menu slider.
        StringBuilder screen = new StringBuilder("menu canvas " + (canvas.activeSelf ? "shown" : "hidden") + ", menus: "
            + string.Join(" ", menus.Where(m => m.activeSelf).Select(m => m.name)) + "; volumes: music " + music.volume + ", fx " + fxSlider.value + "\n");
        TileControl[,] grid = BoardControl.Instance.tileGrid;
        // The grid is null before a game and after ClearBoard, and then only the status line is
        // shown.
        if (grid != null) {
            // Rows run from z 7 down to 0, so rank 8 is on top as in a board diagram. Each square
            // takes two characters, a mark and a letter, so the starting first rank reads "1 R N B
            // Q K B N R".
            for (int z = 7; z >= 0; z--) {
                screen.Append(z + 1);
                for (int x = 0; x < 8; x++) screen.Append(Square(grid[x, z]));
                screen.Append('\n');
            }
            screen.Append("  a b c d e f g h   " + BoardControl.Instance.SideTurn + " to move\n");
            // Only non-empty texts are listed, each under its object's name.
            foreach (Text text in new[] { quitText, endText, consoleText }.Where(t => t.text != "")) {
                screen.Append(text.gameObject.name + ": " + text.text + "\n");
            }
        }
        return screen.ToString();
    }

    // A highlighted square is marked *, the selected piece >; White is upper case.
    string Square(TileControl tile) {
        Chessman man = tile.Occupant;
        // The letter is the first of the piece's type name, so Knight would collide with King's K;
        // it is mapped to N instead.
        char letter = man == null ? '.' : man is Knight ? 'N' : man.GetType().Name[0];
        bool selected = man != null && man.GetComponent<SkinnedMeshRenderer>().material == selectedMat;
        // A highlighted square shows * even when its piece is also selected.
        return (tile.GetComponent<MeshRenderer>().enabled ? "*" : selected ? ">" : " ") + (man != null && man.side == Side.Black ? char.ToLower(letter) : letter);
    }
}

public static class Program {
    public static void Main() {
        Scene scene = new Scene();
        // A reader thread feeds typed lines into a queue, so frames keep running while
        // Console.ReadLine blocks.
        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() => {
            for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
            // End of input marks the queue complete. IsCompleted turns true only once the queue is
            // also empty, so lines already typed still run.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        string shown = "", count = "";
        // The loop ends when Application.Quit is called or input runs out. Each pass runs at most
        // one command and one 0.05-second frame, then sleeps 50 ms, so game time roughly follows
        // real time.
        while (Application.isPlaying && !lines.IsCompleted) {
            if (lines.TryTake(out string line)) scene.Command(line);
            Application.RunFrame(0.05f);
            Thread.Sleep(50);
            string screen = scene.Screen();
            // The screen is printed only when it differs from the last one printed.
            if (screen != shown) Console.Write("\n" + (shown = screen));
            // The countdown is not part of Screen, so it is printed on its own, only while a board
            // exists and only when its text has changed.
            if (scene.countDown.text != count && BoardControl.Instance.tileGrid != null) Console.WriteLine("countdown: " + (count = scene.countDown.text));
        }
    }
}
