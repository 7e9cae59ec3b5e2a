/*
 * Shows an ad through Unity Ads whenever ShowAd is called.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager : MonoBehaviour {

    public void ShowAd() {
        Advertisement.Show();
    }
}
