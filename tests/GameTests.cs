using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game on the example's scene, driven by the host's commands as a user types them.
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so prefs never leak between tests.
    /// </summary>
    public GameTests()
    {
        PlayerPrefs.path = Path.GetTempFileName();
        Advertisement.shown.Clear();
    }

    static void Start(int level = 0, bool firstPlay = true, int coins = 0)
    {
        PlayerPrefs.SetInt(Common.KEY_CURR_LEVEL, level);
        // The flag is stored as 0 for a first play and 1 for a later one.
        PlayerPrefs.SetInt(Common.KEY_FIRST_PLAY, firstPlay ? 0 : 1);
        PlayerPrefs.SetInt(Common.KEY_NUM_COIN, coins);
        Host.Start();
    }

    /// <summary>
    /// Results are ignored; each command still runs two seconds of frames.
    /// </summary>
    static void Do(params string[] commands) => commands.ToList().ForEach(c => Host.Command(c));

    static void Place(string num, string cells) => Do("tap " + num, "drag " + cells);

    static GameObject Find(string name) => GameObject.Find(name);
    /// <summary>
    /// Child 0 is the val object and child 1 the hint object, fixed by the order Host.BuildScene
    /// creates them.
    /// </summary>
    static string Val(string cell) => Find(cell).transform.GetChild(0).GetComponentInChildren<TextMeshPro>().text;
    static string Hint(string cell) => Find(cell).transform.GetChild(1).GetComponentInChildren<TextMeshPro>().text;
    static string Sprite(string name) => Find(name).GetComponent<SpriteRenderer>().sprite.name;
    static Color32 Color(string num) => Find(num).GetComponentInChildren<TextMeshPro>().color;
    /// <summary>
    /// Only roots are searched, matched by current sprite name, so a cell showing cellFocus is not
    /// counted as "cell".
    /// </summary>
    static string[] Named(string sprite) => Engine.Roots().Where(go => go.GetComponent<SpriteRenderer>()?.sprite.name == sprite).Select(go => go.name).ToArray();
    /// <summary>
    /// Find sees only active objects, so a hidden panel or a child of one reads as not shown.
    /// </summary>
    static bool Shows(string name) => Find(name) != null;
    static string CoinText => GameFace.Inst.txtCoinNum.text;

    /// <summary>
    /// Four across slots, then four down slots that cross them. Every down placement reuses digits
    /// already on the board.
    /// </summary>
    static void SolveLevel0()
    {
        Place("12", "0_0_1 0_1_2"); Place("345", "1_0_3 1_1_4 1_2_5"); Place("678", "2_1_6 2_2_7 2_3_8"); Place("90", "3_2_9 3_3_0");
        Place("13", "0_0_1 1_0_3"); Place("246", "0_1_2 1_1_4 2_1_6"); Place("579", "1_2_5 2_2_7 3_2_9"); Place("80", "2_3_8 3_3_0");
    }

    [Fact]
    public void StartLevel()
    {
        Start();
        Assert.Equal(10, Named("cell").Length);
        // Level 0 has 10 cells and 8 number tiles.
        Assert.Equal(new[] { "12", "13", "246", "345", "579", "678", "80", "90" }, Named("num").OrderBy(n => n));
        Assert.Equal(5, Engine.Roots().Count(go => go.name == "bgTxt(Clone)"));
        Assert.True(Shows("canvasGuide"));
        // The first play grants COIN_PRICE coins even though 0 were stored.
        Assert.Equal(Common.COIN_PRICE.ToString(), CoinText);
        Assert.False(Advertisement.Banner.isShowing);
        Assert.True(Advertisement.isInitialized);
        Assert.Contains("rewardedVideo", Advertisement.loaded);

        // A later play: a stored level at MAX_LEVEL wraps to 0, the banner shows, no guide or grant.
        Start(Common.MAX_LEVEL, false, 5);
        Assert.True(Shows("3_3_0"));
        Assert.Equal(0, PlayerPrefs.GetInt(Common.KEY_CURR_LEVEL));
        Assert.False(Shows("canvasGuide"));
        Assert.True(Advertisement.Banner.isShowing);
        Assert.Equal("5", CoinText);
    }

    [Fact]
    public void SelectNumber()
    {
        Start();
        Do("tap 345");
        Assert.Equal(Common.focusColor, Color("345"));
        Assert.Equal("cellFocus", Sprite("1_0_3"));
        Assert.Equal("cell", Sprite("0_0_1"));
        // Tapping the selected number again deselects it.
        Do("tap 345");
        Assert.Equal(Common.normalColor, Color("345"));
        Assert.Equal("cell", Sprite("1_0_3"));

        Place("12", "0_0_1 0_1_2");
        // A number already placed keeps the done colour when tapped.
        Do("tap 12");
        Assert.Equal(Common.doneColor, Color("12"));
    }

    [Fact]
    public void PlaceNumber()
    {
        Start(1);
        // The cells are dragged from the far end, yet 1 still lands on 0_0_1, so a drag works in
        // either direction.
        Place("142", "0_2_2 0_1_4 0_0_1");
        Assert.Equal("1", Val("0_0_1"));
        Assert.Equal("2", Val("0_2_2"));
        Assert.Equal(Common.doneColor, Color("142"));

        // A crossing digit that differs: the cells flash the wrong sprite and nothing is placed.
        Do("tap 5869");
        // Frames are driven directly so the wrong sprite can be seen before two seconds pass.
        // After 60 more frames (one second) it is back to cellFocus.
        Engine.Frame(Find("0_2_2"), press: true);
        new[] { "1_2_7", "2_2_8", "3_2_3" }.ToList().ForEach(c => Engine.Frame(Find(c)));
        Engine.Frame(release: true);
        Assert.Equal("cellWrong", Sprite("1_2_7"));
        Enumerable.Range(0, 60).ToList().ForEach(i => Engine.Frame());
        Assert.Equal("cellFocus", Sprite("1_2_7"));
        Assert.Equal("", Val("1_2_7"));
        Assert.Equal("2", Val("0_2_2"));

        // A slot of another length than the number: nothing is placed.
        Do("drag 1_2_7 1_3_3");
        Assert.Equal("", Val("1_2_7"));
        Assert.Equal(Common.focusColor, Color("5869"));

        // A drag over no slot places nothing, and touch comes back.
        Do("drag 2_1_5 2_2_8 1_2_7");
        Assert.Equal("", Val("2_1_5"));
        Assert.True(GameScene.Inst.TouchAllowedState());
    }

    [Fact]
    public void EraseNumber()
    {
        Start();
        Place("12", "0_0_1 0_1_2");
        Place("13", "0_0_1 1_0_3");
        // Dragging over a filled slot erases it. 0_0_1 keeps its 1 because the down slot 13 still
        // covers it, and 12 can be selected again.
        Do("drag 0_1_2 0_0_1");
        Assert.Equal("", Val("0_1_2"));
        Assert.Equal("1", Val("0_0_1"));
        Do("tap 12");
        Assert.Equal(Common.focusColor, Color("12"));

        // Every cell shared with another filled slot: all digits stay, and touch comes back.
        Do("drag 0_0_1 0_1_2");
        Place("246", "0_1_2 1_1_4 2_1_6");
        Assert.Equal(Common.doneColor, Color("12"));
        // Both cells are covered by other slots, so no digit changes, yet 12 returns to the normal
        // colour and counts as unplaced.
        Do("drag 0_0_1 0_1_2");
        Assert.Equal("2", Val("0_1_2"));
        Assert.Equal(Common.normalColor, Color("12"));
        Assert.True(GameScene.Inst.TouchAllowedState());
    }

    [Fact]
    public void FinishLevel()
    {
        Start();
        SolveLevel0();
        Assert.True(Shows("canvasSS"));
        Assert.True(Shows("txtCoin"));
        Assert.False(Advertisement.Banner.isShowing);
        Assert.Equal(new[] { "video" }, Advertisement.shown);
        // 30 granted on the first play plus the 10 bonus makes 40 stored coins.
        Assert.Equal(Common.COIN_PRICE + Common.COIN_BONUS, PlayerPrefs.GetInt(Common.KEY_NUM_COIN));
        Assert.Equal(1, PlayerPrefs.GetInt(Common.KEY_MAX_REACH_LEVEL));

        // A replay of an earlier level: no bonus, no unlock, the coin reward hidden.
        Start(0, false);
        SolveLevel0();
        Assert.True(Shows("canvasSS"));
        Assert.False(Shows("txtCoin") || Shows("imgCoin"));
        Assert.Equal(0, PlayerPrefs.GetInt(Common.KEY_NUM_COIN));
        Assert.Equal(1, PlayerPrefs.GetInt(Common.KEY_MAX_REACH_LEVEL));
    }

    [Fact]
    public void NextLevel()
    {
        Start();
        Do("click BtnTest");
        Assert.Equal(1, PlayerPrefs.GetInt(Common.KEY_CURR_LEVEL));
        Assert.True(Shows("4_4_4"));
        Do("click BtnTest");
        Assert.Equal(1, PlayerPrefs.GetInt(Common.KEY_CURR_LEVEL));
        Assert.True(Shows("4_4_4"));
    }

    [Fact]
    public void ShowHint()
    {
        // 240 coins pays for eight hints; the first leaves 210, and it reveals one slot of two or
        // three cells.
        Start(0, false, 8 * Common.COIN_PRICE);
        Do("click BtnHint");
        Assert.Equal((7 * Common.COIN_PRICE).ToString(), CoinText);
        string[] hinted = Named("cell").Where(c => Hint(c) != "").ToArray();
        Assert.InRange(hinted.Length, 2, 3);
        Assert.All(hinted, c => Assert.EndsWith("_" + Hint(c), c));

        // Each slot once: eight hints show every cell.
        Enumerable.Range(0, 7).ToList().ForEach(i => Do("click BtnHint"));
        Assert.All(Named("cell"), c => Assert.EndsWith("_" + Hint(c), c));

        // Too few coins: the more-coins panel opens and a drag does nothing.
        Do("click BtnHint");
        Assert.True(Shows("canvasMoreCoin"));
        Place("12", "0_0_1 0_1_2");
        Assert.Equal("", Val("0_0_1"));
    }

    [Fact]
    public void MoreCoins()
    {
        Start(0, false);
        Do("click BtnHint", "click BtnWatchAd");
        Assert.Equal(new[] { "rewardedVideo" }, Advertisement.shown);
        Assert.Equal(Common.COIN_PRICE.ToString(), CoinText);
        Assert.False(Shows("canvasMoreCoin"));
        Assert.True(Advertisement.Banner.isShowing);
        Assert.True(GameScene.Inst.TouchAllowedState());

        // The first hint spends the 30 coins, the second opens the panel, and closing it restores
        // touch after 0.1 s.
        Do("click BtnHint", "click BtnHint", "click BtnCloseMoreCoin");
        Assert.False(Shows("canvasMoreCoin"));
        Assert.True(GameScene.Inst.TouchAllowedState());
    }

    [Fact]
    public void CloseGuide()
    {
        Start();
        Do("click BtnCloseGuide");
        Assert.False(Shows("canvasGuide"));
    }
}
