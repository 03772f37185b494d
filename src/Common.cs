using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public static class Common
{
    // PlayerPrefs keys
    public const string KEY_CURR_LEVEL = "CURR_LEVEL";
    public const string KEY_FIRST_PLAY = "FIRST_PLAY";
    public const string KEY_NUM_COIN = "NUM_COIN";
    public const string KEY_MAX_REACH_LEVEL = "MAX_REACH_LEVEL";

    public const int MAX_LEVEL = 2;     // the number of level files under Resources/Data2

    public const int COIN_PRICE = 30;   // a hint's cost, the first play's grant and a rewarded ad's gift
    public const int COIN_BONUS = 10;   // for clearing the furthest level reached

    public const int L_ORDER = 10;

    // Fractions of screen height: the grid's top edge, set by GameScene.Start, and the bottom margin
    // kept for the banner.
    public static float TOP = 0.7f;
    public static float BOT = 0.1f;

    public const float TIME_ANI = 0.3f;
    public const float TIME_SCALE = 0.15f;
    public const float TIME_FILL_VAL = 0.1f;

    public static Color32 normalColor = new Color32(50, 50, 50, 255);
    public static Color32 focusColor = new Color32(255, 140, 0, 255);
    public static Color32 doneColor = new Color32(180, 180, 180, 255);

    const string GAME_ID = "0000000";
    const string BANNER_ID = "banner";
    const string VIDEO_ID = "video";
    const string REWARDED_ID = "rewardedVideo";

    public static int GetInt(string key) {
        return PlayerPrefs.GetInt(key);
    }

    public static void SetInt(string key, int val) {
        PlayerPrefs.SetInt(key, val);
    }

    /// <summary>
    /// Copies of the background text go to random places on the screen; the prefab keeps them
    /// behind the game.
    /// </summary>
    public static void ShowTxtBg(int count, GameObject _prefab) {
        for (int i = 0; i < count; i ++) {
            Vector2 pos = Camera.main.ScreenToWorldPoint(new Vector2(Random.Range(0, Screen.width), Random.Range(0, Screen.height)));
            GameObject.Instantiate(_prefab, pos, Quaternion.identity);
        }
    }

    // ADS
    public static void CreateAds() {
        Advertisement.Initialize(GAME_ID, true);
    }

    public static void ShowBanner() {
        Advertisement.Banner.Show(BANNER_ID);
    }

    public static void HideBanner() {
        Advertisement.Banner.Hide();
    }

    public static void ShowAds() {
        Advertisement.Show(VIDEO_ID);
    }

    public static void CheckRewards() {
        Advertisement.Load(REWARDED_ID);
    }

    public static void ShowRewards(IUnityAdsShowListener _listener) {
        Advertisement.Show(REWARDED_ID, _listener);
    }
}

public class INDEX
{
    public int i;
    public int j;

    public INDEX(int _i, int _j) {
        i = _i;
        j = _j;
    }
}

/// <summary>
/// One slot: its cells in grid order, its number as the level file gives it, the number placed in it
/// (empty while none is) and whether a hint has shown it.
/// </summary>
public class SRC_DATA
{
    public List<INDEX> myLst;
    public string initialStr;
    public string fillStr = string.Empty;
    public bool hintExposed = false;

    public SRC_DATA(List<INDEX> _lst, string _initialStr) {
        myLst = _lst;
        initialStr = _initialStr;
    }
}
