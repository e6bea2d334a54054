/*
 * Provides integer grid positions and rectangles. MPos adds and subtracts as a vector, finds its
 * eight neighbors and the ring of cells at a given Chebyshev distance, and maps a neighbor back to
 * its direction. UP and DOWN move y by +1 and -1. No method checks grid bounds, so results can
 * fall outside a level.
 */
using System.Collections.Generic;
using System;


public struct MRect
{
    public int x;
    public int y;
    public int width;
    public int height;

    public MRect(int x, int y, int width, int height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;    
    }
}


public struct MPos
{
    public int x;
    public int y;
    public MPos(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
    /// <summary>
    /// Returns the square ring exactly depth steps away, 8 * depth cells: the top row, the bottom
    /// row, then the left and right cells of each middle row. Depth 1 around (0,0) gives
    /// (-1,-1),(0,-1),(1,-1),(-1,1),(0,1),(1,1),(-1,0),(1,0). Depth 0 gives the position itself,
    /// and a negative depth gives an empty list.
    /// </summary>
    public List<MPos> Neighbors(int depth)
    {
        List<MPos> lst = new List<MPos>();
        if (depth == 0)
        {
            lst.Add(this);
            return lst;
        }
        int yMin = this.y - depth;
        int yMax = this.y + depth;
        int xMin = this.x - depth;
        int xMax = this.x + depth;
        for (int x = xMin; x <= xMax; ++x)
        {
            lst.Add(B(x, yMin));
        }
        for (int x = xMin; x <= xMax; ++x)
        {
            lst.Add(B(x, yMax));
        }
        for (int y = yMin + 1; y <= yMax - 1; ++y)
        {
            lst.Add(B(xMin, y));
            lst.Add(B(xMax, y));
        }
        return lst;
    }

    /// <summary>
    /// The order follows Utils.AllDirectionEx.
    /// </summary>
    public List<MPos> NeighborsEx()
    {
        List<MPos> result = new List<MPos>();
        foreach (var d in Utils.AllDirectionEx)
        {
            result.Add(Neighbor(d));
        }
        return result;
    }    

    /// <summary>
    /// Fixed order: left, right, up, down, then the four diagonals.
    /// </summary>
    public MPos[] Neighbors()
    {
        MPos[] neighbors = new MPos[8];
        neighbors[0] = Neighbor(GDirection.LEFT);
        neighbors[1] = Neighbor(GDirection.RIGHT);
        neighbors[2] = Neighbor(GDirection.UP);
        neighbors[3] = Neighbor(GDirection.DOWN);
        neighbors[4] = Neighbor(GDirection.LEFTUP);
        neighbors[5] = Neighbor(GDirection.LEFTDOWN);
        neighbors[6] = Neighbor(GDirection.RIGHTUP);
        neighbors[7] = Neighbor(GDirection.RIGHTDOWN);
        return neighbors;
    }

    public MPos Neighbor(GDirection dir)
    {
        MPos l = new MPos(x, y);
        switch (dir)
        {
            case GDirection.UP: l.y++; break;
            case GDirection.DOWN: l.y--; break;
            case GDirection.LEFT: l.x--; break;
            case GDirection.RIGHT: l.x++; break;
            case GDirection.LEFTUP: l.x--; l.y++; break;
            case GDirection.LEFTDOWN: l.x--; l.y--; break;
            case GDirection.RIGHTUP: l.x++; l.y++; break;
            case GDirection.RIGHTDOWN: l.x++; l.y--; break;
        }
        return l;
    }
    public bool IsNeighbor(MPos pos) //以此为中心的周围一圈
    {
        int d = DistanceEx(pos);
        return d == 1;
    }
    /// <summary>
    /// Returns the direction d for which pos.Neighbor(d) equals this: this (2,3) against pos (3,3)
    /// gives r (-1,0) and so LEFT. It throws unless the two are exactly one step apart, including
    /// when they are equal.
    /// </summary>
    public GDirection NeighborDir(MPos pos) //只考虑nerghbors 方向方法
    {
        if (!IsNeighbor(pos))
        {
            throw new Exception("NeighourDir must be call with neighbors.");
        }
        MPos r = this - pos;
        if (r.x == 0)
        {
            return (r.y < 0) ? GDirection.DOWN : GDirection.UP;
        }
        if (r.y == 0)
        {
            return (r.x < 0) ? GDirection.LEFT : GDirection.RIGHT;
        }
        if (r.x < 0)
        {
            return r.y < 0 ? GDirection.LEFTDOWN : GDirection.LEFTUP;
        }
        return r.y < 0 ? GDirection.RIGHTDOWN : GDirection.RIGHTUP;
    }
    public override bool Equals(object obj)
    {
        if (!(obj is MPos))
        {
            return false;
        }
        MPos pos = (MPos)obj;
        return this.x == pos.x && this.y == pos.y;
    }
    /// <summary>
    /// Equal positions hash alike, but different ones can collide: (1000,0) and (0,1) both give
    /// 1000.
    /// </summary>
    public override int GetHashCode()
    {
        return this.y * 1000 + this.x;
    }
    /// <summary>
    /// Chebyshev distance, the larger of the two axis gaps: (0,0) to (3,-5) is 5, so a diagonal
    /// step counts as 1.
    /// </summary>
    public int DistanceEx(MPos l)//离这个位置的距离
    {
        MPos c = this - l;
        c.x = Math.Abs(c.x);
        c.y = Math.Abs(c.y);

        return c.x > c.y ? c.x : c.y;
    }
    public static MPos operator +(MPos a, MPos b)
    {
        MPos c;
        c.x = a.x + b.x;
        c.y = a.y + b.y;
        return c;
    }
    public static MPos operator -(MPos a)
    {
        MPos b;
        b.x = -a.x;
        b.y = -a.y;
        return b;
    }
    public static MPos operator -(MPos a, MPos b)
    {
        MPos c;
        c.x = a.x - b.x;
        c.y = a.y - b.y;
        return c;
    }
    public static bool operator ==(MPos lhs, MPos rhs)
    {
        return lhs.x == rhs.x && lhs.y == rhs.y;
    }
    public static bool operator !=(MPos lhs, MPos rhs)
    {
        return lhs.x != rhs.x || lhs.y != rhs.y;
    }
    public override string ToString()
    {
        return string.Format("({0},{1})", this.x, this.y);
    }
    /// <summary>
    /// Sets the fields directly without calling the constructor.
    /// </summary>
    public static MPos B(int x, int y)
    {
        MPos l;
        l.x = x;
        l.y = y;
        return l;
    }
};
