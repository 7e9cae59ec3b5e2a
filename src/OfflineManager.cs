/*
 * Runs a single-player game and returns to the menu, keeping one instance alive across scenes.
 * SetupGame spawns a PlayerSingle at the origin as Black, switches the ambient audio to
 * soundsOfWar and builds the board. GoToMainAndReset undoes this, clearing the board and playing
 * menuMusic. isOffline is true only between these two calls.
 */
using UnityEngine;
using UnityEngine.UI;

public class OfflineManager : MonoBehaviour {

    public static OfflineManager instance;
    public bool isOffline;


    [SerializeField]
    private GameObject menuCanvas;

    [SerializeField]
    private GameObject playerPrefab;

    [SerializeField]
    private AudioSource ambientAudio;

    [SerializeField]
    private AudioClip soundsOfWar;

    [SerializeField]
    private AudioClip menuMusic;

    [SerializeField]
    private Button quitBtn;

    [SerializeField]
    private Text countDownTxt;

    private PlayerSingle player;

    /// <summary>
    /// The first instance becomes the shared instance, and any later one destroys its own
    /// GameObject.
    /// </summary>
    void Awake() {
        if (instance == null) {
            instance = this;
        }
        else if (instance != this) {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);

        quitBtn.onClick.AddListener(() => { GoToMainAndReset(); });

    }
    public void SetupGame() {
        isOffline = true;

        GameObject playerObj =  GameObject.Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
        player = playerObj.GetComponent<PlayerSingle>();

        ambientAudio.clip = soundsOfWar;
        ambientAudio.Play();

        menuCanvas.SetActive(false);
        countDownTxt.gameObject.SetActive(false);
        player.Side = Side.Black;

        BoardControl.Instance.BuildBoard();
    }

    public void GoToMainAndReset () {

        isOffline = false;

        StopAllCoroutines();

        // player stays null until SetupGame runs.
        if (player != null) {
            Destroy(player.gameObject);
        }

        menuCanvas.SetActive(true);
        BoardControl.Instance.ClearBoard();

        ambientAudio.clip = menuMusic;
        ambientAudio.Play();

    }
}
