// The host plays Unity's part: it builds the start scene the way the game's Loading scene holds it,
// runs frames, and plays the player's finger on the objects of the scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameHost
{
    public const float CommandSeconds = 2f;
    public Text ProgText;
    public Camera SceneCamera;

    /// <summary>Builds the start scene and runs frames until loading ends (at most 20 s of game time).</summary>
    public static GameHost Start(string dataDir, string package = null)
    {
        EngineLoop.Reset();
        Application.persistentDataPath = dataDir;
        Application.dataPath = package ?? Path.Combine(AppContext.BaseDirectory, "game.apk");
        Application.streamingAssetsPath = Application.dataPath + "!/assets";

        var host = new GameHost();
        host.SceneCamera = NewCamera("SceneCamera");
        host.SceneCamera.gameObject.AddComponent<CameraControllerBehaviour>();
        var loading = new GameObject("Loading");
        host.ProgText = new GameObject("ProgText").AddComponent<Text>();
        host.ProgText.transform.SetParent(loading.transform, false);

        var root = new GameObject("GameRoot").AddComponent<GameRoot>();
        root.SceneCamera = host.SceneCamera;
        root.UIButtomCanvas = NewCanvas("UIButtomCanvas");
        root.UILowestCanvas = NewCanvas("UILowestCanvas");
        root.UICanvas = NewCanvas("UICanvas");
        root.UITopCanvas = NewCanvas("UITopCanvas");
        SetField(root, "ProgText", host.ProgText);
        SetField(root, "Loading", loading.transform);

        for (int i = 0; i < 600 && host.ProgText.text != "100%"; i++)
            EngineLoop.RunFrame();
        return host;
    }

    static Camera NewCamera(string name)
    {
        var camera = new GameObject(name).AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);
        return camera;
    }

    static Canvas NewCanvas(string name)
    {
        var canvas = new GameObject(name).AddComponent<Canvas>();
        canvas.worldCamera = NewCamera(name + "Camera");
        return canvas;
    }

    static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    public void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += EngineLoop.FrameSeconds)
        {
            EngineLoop.RunFrame();
            var shown = new[] { "UICanvas", "UITopCanvas" }.Select(Find).Where(c => c != null)
                .SelectMany(c => c.transform.Cast<Transform>()).Select(t => t.GetComponent<GalsavikRichText>())
                .Where(text => text != null && !string.IsNullOrEmpty(text.text)).ToList();
            foreach (var text in shown.Where(text => !FloatingSeen.Contains(text)))
                Floating.Add(System.Text.RegularExpressions.Regex.Replace(text.text, "<[^>]*>", ""));
            FloatingSeen = new HashSet<GalsavikRichText>(shown);
        }
    }

    /// <summary>The floating texts (damage numbers, MISS, skill names, tips) that showed since the last screen print.</summary>
    public static readonly List<string> Floating = new List<string>();
    /// <summary>The floating texts shown after the last frame.</summary>
    static HashSet<GalsavikRichText> FloatingSeen = new HashSet<GalsavikRichText>();

    /// <summary>The active object at a scene path such as "UICanvas/MainDlg/BattleButton"; "(Clone)" may be left out;
    /// a part "name#N" is the N-th active child of that name.</summary>
    public static GameObject Find(string path)
    {
        IEnumerable<Transform> level = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
            .Select(go => go.transform);
        Transform found = null;
        foreach (var part in path.Split('/'))
        {
            int at = part.LastIndexOf('#'), n;
            if (at <= 0 || !int.TryParse(part.Substring(at + 1), out n))
            {
                at = part.Length;
                n = 1;
            }
            string name = part.Substring(0, at);
            found = level.Where(t => t.gameObject.activeInHierarchy && (t.name == name || t.name == name + "(Clone)")).ElementAtOrDefault(n - 1);
            if (found == null)
                return null;
            level = found.Cast<Transform>();
        }
        return found.gameObject;
    }

    /// <summary>The name of a path part: "#N" follows the N-th active child of one name from the second on.</summary>
    public static string Part(Transform t)
    {
        int n = t.parent == null ? 1 : t.parent.Cast<Transform>().TakeWhile(s => s != t).Count(s => s.gameObject.activeSelf && s.name == t.name) + 1;
        return n > 1 ? t.name + "#" + n : t.name;
    }

    static string PathOf(Transform t) { return (t.parent == null ? "" : PathOf(t.parent) + "/") + Part(t); }

    /// <summary>The canvases' objects in the order they are drawn: canvas by canvas, each before its children.</summary>
    static IEnumerable<Transform> Drawn(Transform t)
    {
        foreach (Transform child in t)
            if (child.gameObject.activeSelf)
                foreach (var d in new[] { child }.Concat(Drawn(child)))
                    yield return d;
    }

    /// <summary>What takes a finger's tap on the object's centre before it: the path of the topmost raycast-target
    /// graphic drawn above it, and not inside it, over that point; for an object off the canvases, an open dialog's
    /// raycast-target mask. Null when the tap reaches the object.</summary>
    public static string CoveredBy(GameObject go)
    {
        var drawn = ScreenPrinter.Canvases.Select(Find).Where(c => c != null).SelectMany(c => Drawn(c.transform)).ToList();
        int at = drawn.IndexOf(go.transform);
        var cover = at < 0 ? drawn.LastOrDefault(t => t.name.StartsWith("UIMask") && t.parent.GetChild(0) == t && Takes(t))
            : drawn.Skip(at + 1).LastOrDefault(t => Takes(t) && !Inside(t, go.transform) && Over(t, go.transform.position));
        return cover == null ? null : PathOf(cover);
    }

    static bool Takes(Transform t)
    {
        var graphic = t.GetComponent<Graphic>();
        return graphic != null && graphic.enabled && graphic.raycastTarget && t is RectTransform;
    }

    static bool Inside(Transform t, Transform parent) { return t != null && (t == parent || Inside(t.parent, parent)); }

    static bool Over(Transform t, Vector3 point)
    {
        float w = ((RectTransform)t).sizeDelta.x / 2, h = ((RectTransform)t).sizeDelta.y / 2;
        for (var p = t; p != null; p = p.parent)
        {
            w *= p.localScale.x;
            h *= p.localScale.y;
        }
        return Math.Abs(point.x - t.position.x) < Math.Abs(w) && Math.Abs(point.y - t.position.y) < Math.Abs(h);
    }

    public void Click(GameObject go, Vector2 position = default(Vector2))
    {
        var data = new PointerEventData(null) { position = position };
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
    }

    /// <summary>A long press; the release clicks only when no dialog opened over the object meanwhile.</summary>
    public void Hold(GameObject go, Vector2 position = default(Vector2))
    {
        var data = new PointerEventData(null) { position = position };
        string dialogs = OpenDialogs();
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
        Run(1f);
        ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
        if (OpenDialogs() == dialogs)
            ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler);
    }

    static string OpenDialogs()
    {
        return string.Join(",", UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
            .Where(root => root.GetComponent<Canvas>() != null)
            .SelectMany(root => root.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name)));
    }

    /// <summary>What a finger on map tile (x, y) touches: the tile's own object, or the board under a cleared tile (its collider shrunk to nothing).</summary>
    public GameObject TileTarget(int x, int y, out Vector2 screen)
    {
        var map = SweeperMgr.Instance.MapBehaviour;
        screen = SceneCamera.WorldToScreenPoint(PosUtils.GetCenterPos(MPos.B(x, y)));
        var target = RangeTarget(x, y);
        if (target != null)
            return target;
        var stone = map.GetStone(MPos.B(x, y));
        // A shown monster's figure stands in front of its tile once it has its collider.
        var figure = stone is MonsterBehaviour && stone.State == StoneState.COVERED ? ((MonsterBehaviour)stone).ShowMonster : null;
        if (figure != null && figure.activeInHierarchy && figure.GetComponent<BoxCollider2D>() != null)
            return figure;
        // A cleared stone shrinks its collider to nothing, so the finger reaches the board under it.
        return stone != null && stone.gameObject.activeInHierarchy && stone.GetComponent<BoxCollider2D>().size != Vector2.zero ? stone.gameObject : map.gameObject;
    }

    /// <summary>The tappable icon of an item's target range over tile (x, y), drawn above the tile, or null.</summary>
    public static GameObject RangeTarget(int x, int y)
    {
        var menu = Find("ItemsMenu");
        if (menu != null)
            foreach (Transform t in menu.transform)
                if (t.childCount > 0 && Vector2.Distance(t.position, PosUtils.GetTopPos(MPos.B(x, y))) < 0.01f)
                    return t.GetChild(0).gameObject;
        return null;
    }

    public bool Command(string line, TextWriter output)
    {
        var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return true;
        Vector2 screen;
        switch (words[0])
        {
            case "quit":
                return false;
            case "show":
                output.Write(ScreenPrinter.Print());
                return true;
            case "wait":
                Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "click":
            case "hold":
                var go = Find(words[1]);
                if (go == null)
                {
                    output.WriteLine("no active object at " + words[1]);
                    return true;
                }
                if (Covered(go, output))
                    return true;
                if (words[0] == "click") Click(go); else Hold(go);
                break;
            case "tile":
            case "holdtile":
                if (SweeperMgr.Instance.MapBehaviour == null)
                {
                    output.WriteLine("no board");
                    return true;
                }
                var target = TileTarget(int.Parse(words[1]), int.Parse(words[2]), out screen);
                if (Covered(target, output))
                    return true;
                if (words[0] == "tile") Click(target, screen); else Hold(target, screen);
                break;
            default:
                output.WriteLine("commands: click PATH, hold PATH, tile X Y, holdtile X Y, wait SECONDS, show, quit");
                return true;
        }
        Run(CommandSeconds);
        output.Write(ScreenPrinter.Print());
        return true;
    }

    static bool Covered(GameObject go, TextWriter output)
    {
        string cover = CoveredBy(go);
        if (cover != null)
            output.WriteLine("covered by " + cover);
        return cover != null;
    }
}
