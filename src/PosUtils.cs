using UnityEngine;

/// <summary>
/// World positions on the board (the map sits at the origin). Tile (x, y) spans x-1..x across and
/// 1.8111111 + (y-1) * 0.9222222 upwards, 0.9222222 high, as MapBehaviour.OnClickMap reads it back.
/// A higher layer lies nearer the camera and draws over the lower ones.
/// </summary>
public static class PosUtils
{
    const float BOTTOM = 1.8111111f;
    const float HEIGHT = 0.9222222f;
    const float LAYERZ = 0.1f;

    const int MANLAYER = 6;
    const int MONSTERLAYER = 5;
    const int ITEMLAYER = 3;
    const int TIPLAYER = 7;

    public static Vector3 GetCenterPos(MPos pos, int layer = 1)
    {
        return new Vector3(pos.x - 0.5f, BOTTOM + (pos.y - 0.5f) * HEIGHT, -layer * LAYERZ);
    }

    public static Vector3 GetStonePos(MPos pos, int layer)
    {
        return GetCenterPos(pos, layer);
    }

    public static Vector3 GetManPos(MPos pos)
    {
        return GetCenterPos(pos, MANLAYER);
    }

    public static Vector3 GetMonsterPos(MPos pos)
    {
        return GetCenterPos(pos, MONSTERLAYER);
    }

    public static Vector3 GetItemPos(MPos pos)
    {
        return GetCenterPos(pos, ITEMLAYER);
    }

    public static Vector3 GetBoxTreasurePos(MPos pos)
    {
        return GetCenterPos(pos, ITEMLAYER);
    }

    /// <summary>
    /// The upper part of the tile, over everything on it.
    /// </summary>
    public static Vector3 GetTopPos(MPos pos)
    {
        return GetCenterPos(pos, TIPLAYER) + new Vector3(0, HEIGHT * 0.25f, 0);
    }

    /// <summary>
    /// The lower part of the tile, over everything on it.
    /// </summary>
    public static Vector3 GetButtomPos(MPos pos)
    {
        return GetCenterPos(pos, TIPLAYER) - new Vector3(0, HEIGHT * 0.25f, 0);
    }
}
