/*
 * Button handlers for the game's panels and coin counter. BtnHint acts only while GameScene allows
 * touch and turns touch off first. It then either spends COIN_PRICE coins kept in PlayerPrefs and
 * starts GameScene's hint coroutine, or opens the more-coins panel. BtnWatchAd shows a rewarded ad
 * with this object as listener, and a completed view calls GameScene.RewardSuccess.
 * BtnCloseMoreCoin restores touch after 0.1 s.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class GameFace : MonoBehaviour, IUnityAdsShowListener
{
    public GameObject canvasGuide;
    public GameObject canvasSS;
    public GameObject canvasMoreCoin;

    public Text txtCoinNum;
    public Text txtCoin;
    public Image imgCoin;

    public static GameFace Inst;

    void Awake()
    {
        Inst = this;
    }

    public void SetTxt(Text _txt, string _str) {
        _txt.text = _str;
    }

    public void SetCanvasVisible(GameObject _canvas, bool b) {
        _canvas.SetActive(b);
    }

    // BUTTONS
    public void BtnHint() {
        if (GameScene.Inst.TouchAllowedState()) {
            int numCoin = Common.GetInt(Common.KEY_NUM_COIN);
            GameScene.Inst.TouchToggle(false);

            // With 35 coins a hint leaves 5. With 29 the panel opens, no coins are taken and touch
            // stays off.
            if (numCoin >= Common.COIN_PRICE) {
                numCoin -= Common.COIN_PRICE;
                Common.SetInt(Common.KEY_NUM_COIN, numCoin);
                SetTxt(txtCoinNum, numCoin.ToString());

                GameScene.Inst.StartCoroutine(GameScene.Inst.ShowHint(0.1f));
            } else {
                SetCanvasVisible(canvasMoreCoin, true);
            }
        }
    }

    public void BtnWatchAd() {
        Common.ShowRewards(this);
    }

    public void BtnCloseMoreCoin() {
        SetCanvasVisible(canvasMoreCoin, false);
        GameScene.Inst.StartCoroutine(GameScene.Inst.TouchToggle(0.1f, true));
    }

    public void BtnCloseGuide() {
        SetCanvasVisible(canvasGuide, false);
    }

    public void OnUnityAdsShowComplete(string placementId, UnityAdsShowCompletionState showCompletionState) {
        if (showCompletionState == UnityAdsShowCompletionState.COMPLETED) GameScene.Inst.RewardSuccess();
    }
}
