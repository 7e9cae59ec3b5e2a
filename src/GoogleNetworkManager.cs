/*
 * Runs an online match over Google Play Games real-time multiplayer. StartQuickGame asks for a
 * game with one opponent. When the room is ready, OnRoomConnected finds the opponent, spawns the
 * local Player from the prefab, gives it a side, builds the board and hides the menu. Messages
 * from the opponent reach OnRealTimeMessageReceived, whose first byte picks a move or a turn
 * switch for the Player. The quit button leaves the room and destroys the Player.
 */
using UnityEngine;
using UnityEngine.UI;
using GooglePlayGames;
using GooglePlayGames.BasicApi.Multiplayer;

public class GoogleNetworkManager : MonoBehaviour, RealTimeMultiplayerListener {

    public static GoogleNetworkManager instance;

    public bool EndGame { get; set; }

    // Answered by the billing side, which has not sold the full game here.
    public bool HasFullGame { get; set; }

    public Participant Opponent { get; private set; }

    public Text QuitBtnText;
    public Text CountDownText;
    public Text EndGameText;
    public Text ConsoleText;
    public AdManager AdManager;

    [SerializeField]
    private GameObject menuCanvas;

    [SerializeField]
    private GameObject playerPrefab;

    [SerializeField]
    private Button quitBtn;

    private Player player;

    void Awake() {
        // The first instance is kept; any later copy destroys its own object.
        if (instance == null) {
            instance = this;
        }
        else if (instance != this) {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);

        quitBtn.onClick.AddListener(() => { LeaveGame(); });
        // Activate makes Play Games the active Social platform, so calls through Social reach it.
        PlayGamesPlatform.Activate();
    }

    public void StartQuickGame() {
        // Asks for exactly one opponent, minimum and maximum both 1, in variant 0.
        PlayGamesPlatform.Instance.RealTime.CreateQuickGame(1, 1, 0, this);
    }

    public Participant GetSelf() {
        return PlayGamesPlatform.Instance.RealTime.GetSelf();
    }

    public void OnRoomConnected(bool success) {
        if (!success) {
            return;
        }

        // Of the connected participants, the one whose id differs from our own is the opponent.
        foreach (Participant participant in PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants()) {
            if (participant.ParticipantId != GetSelf().ParticipantId) {
                Opponent = participant;
            }
        }

        EndGame = false;
        // Clears the end message left by any earlier match.
        EndGameText.text = "";

        GameObject playerObj = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
        player = playerObj.GetComponent<Player>();
        // Both players compare the same two ids ordinally and so reach opposite answers: with ids
        // "3f" and "9c", "3f" plays White and "9c" plays Black.
        player.Side = string.CompareOrdinal(GetSelf().ParticipantId, Opponent.ParticipantId) < 0 ? Side.White : Side.Black;
        player.OpponentID = Opponent.ParticipantId;

        BoardControl.Instance.BuildBoard();
        menuCanvas.SetActive(false);
        CountDownText.gameObject.SetActive(true);
    }

    public void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data) {
        // Byte 0 is the NetworkingCode; for a move, bytes 1 to 4 go to RpcMovePiece unchanged. Any
        // other code is ignored.
        if (data[0] == (byte)NetworkingCode.playerMakesMove) {
            player.RpcMovePiece(data[1], data[2], data[3], data[4]);
        } else if (data[0] == (byte)NetworkingCode.switchTurn) {
            player.RpcSwitchSide();
        }
    }

    void LeaveGame() {
        // player is null until a room connects, so leaving before then does nothing.
        if (player != null) {
            PlayGamesPlatform.Instance.RealTime.LeaveRoom();
            Destroy(player.gameObject);
        }
    }
}
