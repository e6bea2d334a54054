// Stand-in for the AStar.Algorithms path finder: a plain A* over a cost grid (0 = blocked, otherwise the cost of stepping on the cell).
using System;
using System.Collections.Generic;

namespace AStar.Algorithms
{
    public enum HeuristicFormula { DiagonalShortCut }

    public struct AStarPoint
    {
        public int X, Y;
        public AStarPoint(int x, int y) { X = x; Y = y; }
    }

    public struct PathFinderNode
    {
        public int X, Y;
    }

    public class PathFinder
    {
        static readonly int[,] Directions = { { 1, 0 }, { 0, 1 }, { -1, 0 }, { 0, -1 }, { 1, 1 }, { -1, 1 }, { -1, -1 }, { 1, -1 } };
        readonly int[,] grid;

        public bool Diagonals { get; set; } = true;
        public bool HeavyDiagonals { get; set; }
        public int HeuristicEstimate { get; set; } = 2;
        public HeuristicFormula Formula { get; set; }

        public PathFinder(int[,] grid) { this.grid = grid; }

        // The nodes from start to end, both included, or null when end cannot be reached.
        // The end cell is always enterable (costing 1 step), whatever its own value.
        public List<PathFinderNode> FindPath(AStarPoint start, AStarPoint end)
        {
            int w = grid.GetLength(0), h = grid.GetLength(1);
            var g = new double[w, h];
            var parent = new int[w, h];
            var closed = new bool[w, h];
            for (int x = 0; x < w; x++) for (int y = 0; y < h; y++) { g[x, y] = double.PositiveInfinity; parent[x, y] = -1; }
            var open = new PriorityQueue<int, (double, long)>();
            long seq = 0;
            g[start.X, start.Y] = 0;
            open.Enqueue(start.X * h + start.Y, (Heuristic(start.X, start.Y, end), seq++));
            int dirs = Diagonals ? 8 : 4;
            while (open.Count > 0)
            {
                int cur = open.Dequeue(), cx = cur / h, cy = cur % h;
                if (closed[cx, cy]) continue;
                closed[cx, cy] = true;
                if (cx == end.X && cy == end.Y) return Path(parent, h, end);
                for (int d = 0; d < dirs; d++)
                {
                    int nx = cx + Directions[d, 0], ny = cy + Directions[d, 1];
                    if (nx < 0 || ny < 0 || nx >= w || ny >= h || closed[nx, ny]) continue;
                    bool isEnd = nx == end.X && ny == end.Y;
                    if (grid[nx, ny] == 0 && !isEnd) continue;
                    double step = isEnd ? 1 : grid[nx, ny];
                    if (d >= 4) step *= HeavyDiagonals ? 2 : 1.41;
                    double ng = g[cx, cy] + step;
                    if (ng >= g[nx, ny]) continue;
                    g[nx, ny] = ng;
                    parent[nx, ny] = cur;
                    open.Enqueue(nx * h + ny, (ng + Heuristic(nx, ny, end), seq++));
                }
            }
            return null;

            List<PathFinderNode> Path(int[,] from, int height, AStarPoint last)
            {
                var path = new List<PathFinderNode>();
                for (int n = last.X * height + last.Y; n != -1; n = from[n / height, n % height])
                    path.Add(new PathFinderNode { X = n / height, Y = n % height });
                path.Reverse();
                return path;
            }
        }

        double Heuristic(int x, int y, AStarPoint end)
        {
            // DiagonalShortCut: diagonal steps for the common part, straight steps for the rest.
            int dx = Math.Abs(x - end.X), dy = Math.Abs(y - end.Y);
            int diagonal = Math.Min(dx, dy), straight = dx + dy;
            return HeuristicEstimate * (2 * diagonal + (straight - 2 * diagonal));
        }
    }
}
