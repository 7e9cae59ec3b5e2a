/*
 * Runs the menu canvas and the audio settings. Button handlers choose which entry of menus is
 * active. Two pairs of sliders, one for the main menu and one in game, stay in step with the
 * volumes saved in PlayerPrefs under MusicVolume and FXVolume. Start restores the saved values,
 * and the change handlers save new ones, apply music volume to musicSource and apply FX volume to
 * each piece's AudioSource.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using GooglePlayGames;

public class MenuManager : MonoBehaviour {
    /// <summary>
    /// MainMenu shows index 0, and the other handlers switch to indexes 1, 2, 3 and 4, so at least
    /// five entries are needed.
    /// </summary>
    [SerializeField]
    private GameObject[] menus;
    [SerializeField]
    private GameObject menuCanvas;

    [SerializeField]
    private Slider musicSlider;

    [SerializeField]
    private Slider fxSlider;

    [SerializeField]
    private Slider inGameMusicSlider;

    [SerializeField]
    private Slider inGameFXSlider;

    [SerializeField]
    private AudioSource musicSource;

    [SerializeField]
    private GameObject googleNetworkManager;
    [SerializeField]
    private GameObject offlineManager;


    /// <summary>
    /// With no saved key, a volume of 1 is stored and the sliders keep their scene values. FX
    /// volume only sets the sliders here and reaches piece audio only through FXVolumeChange.
    /// </summary>
    public void Start() {
        if (PlayerPrefs.HasKey("MusicVolume")) {
            musicSource.volume = PlayerPrefs.GetFloat("MusicVolume");
            musicSlider.value = musicSource.volume;
            inGameMusicSlider.value = musicSource.volume;
        } else {
            musicSource.volume = 1f;
            PlayerPrefs.SetFloat("MusicVolume", 1f);
        }
        
        if (PlayerPrefs.HasKey("FXVolume")) {
            fxSlider.value = PlayerPrefs.GetFloat("FXVolume");
            inGameFXSlider.value = PlayerPrefs.GetFloat("FXVolume");
        } else {
            PlayerPrefs.SetFloat("FXVolume", 1f);
        }
    }

    public void CloseMenu() {
        menuCanvas.SetActive(false);
    }

    public void MainMenu() {
        foreach (GameObject menu in menus) {
            menu.SetActive(false);
        }

        menus[0].SetActive(true);
    }

    public void PlayMenu() {
        menus[0].SetActive(false);
        menus[1].SetActive(true);
    }

    public void IAPMenu() {
        menus[0].SetActive(false);
        menus[2].SetActive(true);
    }

    /// <summary>
    /// Only activates panel 3 and leaves the other panels as they are, so it opens over whatever is
    /// showing.
    /// </summary>
    public void InGameOptionsMenu () {
        menus[3].SetActive(true);
    }

    public void LaunchLeaderboard () {
        Social.ShowLeaderboardUI();
    }

    public void OptionsMenu() {
        menus[0].SetActive(false);
        menus[4].SetActive(true);
    }

    public void Quit() {
        Application.Quit();
    }

    public void MusicVolumeChange(Slider slider) {
        PlayerPrefs.SetFloat("MusicVolume", slider.value);
        musicSource.volume = slider.value;
        musicSlider.value = musicSource.volume;
        inGameMusicSlider.value = musicSource.volume;
    }

    /// <summary>
    /// Piece updates are skipped while tileGrid is null, for example before a board is built.
    /// Otherwise every occupied tile's piece gets the slider value.
    /// </summary>
    public void FXVolumeChange(Slider slider) {
        PlayerPrefs.SetFloat("FXVolume", slider.value);
        fxSlider.value = PlayerPrefs.GetFloat("FXVolume");
        inGameFXSlider.value = PlayerPrefs.GetFloat("FXVolume");

        if (BoardControl.Instance.tileGrid != null) {
            foreach (TileControl tile in BoardControl.Instance.tileGrid) {
                if (tile.Occupant != null) {
                    tile.Occupant.GetComponent<AudioSource>().volume = slider.value;
                }
            }
        }
    }
}
