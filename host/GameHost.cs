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
            foreach (var text in new[] { "UICanvas", "UITopCanvas" }.Select(Find).Where(c => c != null)
                .SelectMany(c => c.transform.Cast<Transform>()).Select(t => t.GetComponent<GalsavikRichText>()))
                if (text != null && !string.IsNullOrEmpty(text.text) && FloatingSeen.Add(text))
                    Floating.Add(System.Text.RegularExpressions.Regex.Replace(text.text, "<[^>]*>", ""));
        }
    }

    /// <summary>The floating texts (damage numbers, MISS, skill names, tips) that showed since the last screen print.</summary>
    public static readonly List<string> Floating = new List<string>();
    static readonly HashSet<GalsavikRichText> FloatingSeen = new HashSet<GalsavikRichText>();

    /// <summary>The active object at a scene path such as "UICanvas/MainDlg/BattleButton"; "(Clone)" may be left out.</summary>
    public static GameObject Find(string path)
    {
        IEnumerable<Transform> level = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
            .Select(go => go.transform);
        Transform found = null;
        foreach (var part in path.Split('/'))
        {
            found = level.FirstOrDefault(t => t.gameObject.activeInHierarchy && (t.name == part || t.name == part + "(Clone)"));
            if (found == null)
                return null;
            level = found.Cast<Transform>();
        }
        return found.gameObject;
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
}
