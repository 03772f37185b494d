// The host's part: builds the scene "GameScene" as the Unity scene holds it, on the engine stand-in
// in stubs/, and takes typed commands.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs the game from the console. It builds the scene, prints it, and then turns each typed line
/// into simulated pointer input or a button call, advancing the fixed frame clock in between.
/// </summary>
public static class Host
{
    const int FRAMES = 120;     // two seconds of game time after each command

    /// <summary>
    /// Reads lines until input ends or Command returns false on "quit". The screen is printed once
    /// after startup and again after every other command.
    /// </summary>
    public static void Main()
    {
        Start();
        Console.Write(Print());
        string line;
        while ((line = Console.ReadLine()) != null && Command(line)) Console.Write(Print());
    }

    /// <summary>
    /// The screen size must be set before the scene is built, because the camera's mapping and the
    /// background placement read it. LoadScene only marks the scene; Engine.Frame builds it at the
    /// end of the first frame, and the next frame sends Start. Calling this again destroys the
    /// previous scene's roots first.
    /// </summary>
    public static void Start()
    {
        Screen.width = 1080;
        Screen.height = 1920;
        SceneManager.scenes["GameScene"] = BuildScene;
        SceneManager.LoadScene("GameScene");
        Run(1 + FRAMES);
    }

    static void Run(int frames)
    {
        for (int i = 0; i < frames; i++) Engine.Frame();
    }

    // Blank placeholder sprites of a fixed size
    static GameObject Sprite(string name, float width, float height, GameObject parent)
    {
        // The object and its sprite get the same name, so Print shows a sprite change as a
        // different name in brackets.
        GameObject go = new GameObject(name);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite { name = name, rect = new Rect { width = width, height = height } };
        go.transform.SetParent(parent.transform);
        return go;
    }

    static T Child<T>(GameObject parent, string name) where T : Component, new()
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    static void BuildScene()
    {
        new GameObject("Main Camera").AddComponent<Camera>();

        // Prefabs are assets, not on screen.
        GameObject prefabs = new GameObject("Prefabs");
        // Engine.Active and Roots skip this inactive object and its children, so templates get no
        // Start or Update, can't be found and aren't printed. Each template's own activeSelf stays
        // true, so Instantiate's copies come out active.
        prefabs.SetActive(false);
        GameObject cell = Sprite("cell", 100, 100, prefabs);
        // Creation order fixes the child order: val is child 0 and hint is child 1.
        Child<TextMeshPro>(cell, "val");
        Child<TextMeshPro>(cell, "hint").color = new Color32(150, 150, 150, 255);
        cell.AddComponent<TouchObj>();
        GameObject num = Sprite("num", 200, 100, prefabs);
        Child<TextMeshPro>(num, "txt").color = Common.normalColor;
        num.AddComponent<TouchObj>().isNum = true;
        TextMeshPro bgTxt = Child<TextMeshPro>(prefabs, "bgTxt");
        bgTxt.text = "123";
        bgTxt.color = new Color32(235, 235, 235, 255);

        // Awake runs here, before the prefab fields below are set; Start waits for the next frame,
        // when they all are.
        GameScene scene = new GameObject("GameScene").AddComponent<GameScene>();
        scene.bgTxtPrefab = bgTxt.gameObject;
        scene.cellPrefab = cell;
        scene.cellTouchPrefab = Sprite("cellTouch", 100, 100, prefabs);
        scene.cellFocusPrefab = Sprite("cellFocus", 100, 100, prefabs);
        scene.cellWrongPrefab = Sprite("cellWrong", 100, 100, prefabs);
        scene.numPrefab = num;

        GameFace face = new GameObject("GameFace").AddComponent<GameFace>();
        // Only canvasMain starts active. Hidden canvases, and txtCoin and imgCoin under canvasSS,
        // stay out of Find and Print until shown.
        face.txtCoinNum = Child<Text>(Canvas("canvasMain", "coins", true), "txtCoinNum");
        face.canvasGuide = Canvas("canvasGuide", "Select a number, then drag over its cells.", false);
        face.canvasSS = Canvas("canvasSS", "Clear!", false);
        face.txtCoin = Child<Text>(face.canvasSS, "txtCoin");
        face.txtCoin.text = "+" + Common.COIN_BONUS;
        face.imgCoin = Child<Image>(face.canvasSS, "imgCoin");
        face.canvasMoreCoin = Canvas("canvasMoreCoin", "Watch an ad for " + Common.COIN_PRICE + " coins?", false);
    }

    static GameObject Canvas(string name, string text, bool active)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<Text>().text = text;
        go.SetActive(active);
        return go;
    }

    // tap NAME | drag NAME NAME ... | click METHOD; false on quit
    public static bool Command(string line)
    {
        // Empty entries are dropped, so a blank line runs no frames and only causes a reprint.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        if (words[0] == "quit") return false;
        // Find sees only active objects under active parents, so a hidden or unknown name becomes
        // null and the command falls to the usage line.
        GameObject[] objects = words.Skip(1).Select(GameObject.Find).ToArray();
        if ((words[0] == "tap" || words[0] == "drag") && objects.Length > 0 && !objects.Contains(null))
        {
            // Tap and drag share these steps: press on the first object (OnMouseEnter is skipped
            // if the pointer is already there), enter each further object in its own frame, then
            // release in place.
            Engine.Frame(objects[0], press: true);
            foreach (GameObject go in objects.Skip(1)) Engine.Frame(go);
            Engine.Frame(release: true);
        }
        else if (words[0] == "click" && words.Length == 2 && Click(words[1])) { }
        else Console.WriteLine("? tap NAME | drag NAME NAME ... | click METHOD | quit");
        Run(FRAMES);
        return true;
    }

    // A UI button: the public method of that name on GameFace or GameScene
    static bool Click(string method)
    {
        foreach (MonoBehaviour b in new MonoBehaviour[] { GameFace.Inst, GameScene.Inst })
        {
            MethodInfo m = b.GetType().GetMethod(method, Type.EmptyTypes);
            // GetMethod with no parameter types finds public parameterless methods; the
            // DeclaringType check rejects inherited ones such as ToString.
            if (m != null && m.DeclaringType == b.GetType()) { m.Invoke(b, null); return true; }
        }
        return false;
    }

    public static string Print()
    {
        string text = "";
        // Only root objects with a sprite or an active text are listed; their children print
        // inside Describe.
        var rows = Engine.Roots().Where(go => go.GetComponent<SpriteRenderer>() != null || go.GetComponentInChildren<TextMeshPro>() != null)
            .GroupBy(go => Math.Round(Camera.main.WorldToScreenPoint(go.transform.position).y)).OrderByDescending(row => row.Key);
        foreach (var row in rows)
        {
            text += string.Join("  ", row.OrderBy(go => go.transform.position.x).Select(Describe)) + "\n";
        }
        foreach (GameObject go in Engine.Roots().Where(go => go.name.StartsWith("canvas"))) text += "[" + Describe(go) + "]\n";
        return text + "banner: " + (Advertisement.Banner.isShowing ? "on" : "off") + "; ads shown: " + string.Join(", ", Advertisement.shown) + "\n";
    }

    static string Describe(GameObject go)
    {
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        string text = go.name + (sr != null ? "(" + sr.sprite.name + ")" : "");
        foreach (Component c in go.GetComponentsInChildren<Component>())
        {
            // A child's text is labelled with the child's name. For example, a hint child with
            // text 1 in gray 150,150,150 adds hint='1'#969696.
            string label = " " + (c.gameObject == go ? "" : c.gameObject.name + "=");
            if (c is TextMeshPro tmp && tmp.text != "") text += label + "'" + tmp.text + "'" + tmp.color;
            if (c is Text txt && txt.text != "") text += label + "'" + txt.text + "'";
            if (c is Image) text += " " + c.gameObject.name;
        }
        return text;
    }
}
