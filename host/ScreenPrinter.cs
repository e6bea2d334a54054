// The renderer's plain stand-in: prints the open dialogs with their active texts and buttons, and the board.
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class ScreenPrinter
{
    /// <summary>
    /// Listed in drawing order, lowest first: Print shows dialogs in this order, and
    /// GameHost.CoveredBy treats later canvases as drawn above earlier ones.
    /// </summary>
    public static readonly string[] Canvases = { "UILowestCanvas", "UIButtomCanvas", "UICanvas", "UITopCanvas" };

    public static string Print()
    {
        var sb = new StringBuilder("==== screen ====\n");
        var loading = GameHost.Find("Loading");
        if (loading != null)
            sb.AppendLine("Loading " + loading.GetComponentInChildren<Text>().text);
        // Find returns null for a missing or inactive canvas, so that canvas is skipped.
        foreach (var canvas in Canvases.Select(GameHost.Find).Where(c => c != null))
            foreach (Transform dlg in canvas.transform)
                if (dlg.gameObject.activeInHierarchy)
                {
                    sb.AppendLine("[" + canvas.name + "/" + dlg.name + "]");
                    // Paths start empty under each dialog, so the header's canvas and dialog names
                    // plus a printed path give a path that GameHost.Find accepts.
                    PrintTree(dlg, "", sb);
                }
        if (GameHost.Floating.Count > 0)
            sb.AppendLine("floating: " + string.Join(" | ", GameHost.Floating));
        // Clearing after each print means each text that GameHost.Run collects shows in one print
        // only.
        GameHost.Floating.Clear();
        // During loading there may be no SweeperMgr instance or no map yet, and then no board is
        // printed.
        var map = SweeperMgr.Instance == null ? null : SweeperMgr.Instance.MapBehaviour;
        if (map != null && map.Stones != null)
            PrintBoard(map, sb);
        return sb.ToString();
    }

    static void PrintTree(Transform t, string path, StringBuilder sb)
    {
        foreach (Transform child in t)
        {
            // A zero scale hides a child without deactivating it, so it and its whole subtree are
            // skipped.
            if (!child.gameObject.activeSelf || child.localScale.x == 0 || child.localScale.y == 0)
                continue;
            string p = path + GameHost.Part(child);
            var button = child.GetComponent<Button>();
            var text = child.GetComponent<Text>();
            if (button != null && button.enabled)
                sb.AppendLine("  [button] " + p + (button.interactable ? "" : " (off)"));
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
                sb.AppendLine("  " + p + ": " + text.text.Replace("\n", " / "));
            PrintTree(child, p + "/", sb);
        }
    }

    /// <summary>Two characters a tile, top row first: ## hidden, !! marked, digits around ground, +x a target of the item being used, M monster (B boss), i item (or a dead monster's chest), E exit, S shop, W wall, @ the hero.</summary>
    static void PrintBoard(MapBehaviour map, StringBuilder sb)
    {
        sb.AppendLine("board " + map.name + " " + map.Width + "x" + map.Height + ", hero at " + SweeperMgr.Instance.ManPosition.x + "," + SweeperMgr.Instance.ManPosition.y);
        // Rows run from the top row down, so y grows upward as it does on screen.
        for (int y = map.Height - 1; y >= 0; y--)
        {
            sb.Append(y.ToString().PadLeft(2)).Append(' ');
            for (int x = 0; x < map.Width; x++)
                sb.Append(GameHost.RangeTarget(x, y) != null ? "+" + Cell(map, x, y)[1] : Cell(map, x, y));
            sb.AppendLine();
        }
        // Three spaces match the two-character row label and its space, so the column numbers line
        // up.
        sb.Append("   ");
        for (int x = 0; x < map.Width; x++)
            sb.Append(x.ToString().PadLeft(2));
        sb.AppendLine();
    }

    static string Cell(MapBehaviour map, int x, int y)
    {
        // The hero's tile prints "@" whatever stone lies there.
        if (SweeperMgr.Instance.ManPosition.x == x && SweeperMgr.Instance.ManPosition.y == y)
            return " @";
        var stone = map.GetStone(MPos.B(x, y));
        if (stone == null)
            return " .";
        if (stone.State == StoneState.UNCOVER)
            return stone.isSign ? "!!" : stone is WallBehaviour ? " W" : "##";
        // An active, non-empty TextMesh on the stone is printed right-aligned in two characters,
        // e.g. "3" becomes " 3".
        var tip = stone.GetComponentsInChildren<TextMesh>().FirstOrDefault(t => t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text));
        if (tip != null)
            return tip.text.PadLeft(2);
        if (stone.State == StoneState.DESTORY)
            return stone is ExitBehaviour ? " E" : stone is MonsterBehaviour && ((MonsterBehaviour)stone).IsBoxState ? " i" : " .";
        if (stone is MonsterBehaviour)
            return ((MonsterBehaviour)stone).Grade == Grade.BOSS ? " B" : " M";
        if (stone is ItemBehaviour) return " i";
        if (stone is ExitBehaviour) return " E";
        if (stone is ShopBehaviour) return " S";
        if (stone is CommonBehaviour) return " .";
        // Any stone type not matched above prints as a wall.
        return " W";
    }
}
