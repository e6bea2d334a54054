/*
 * Holds one generated chapter level: a Width by Height grid of stones and attributes indexed [x,
 * y], with its random source, monster counts and the birth, exit and shop positions. Both helpers
 * check a position against the same grid bounds.
 */
using Mars.Core;
using System;
public class ChapterLevelInfo
{
    public int Width;
    public int Height;
    public int[] Barrings;
    public StoneData[,] Datas;
    public int[,] Attribs;
    public int RandSeed;
    public RandomEx Rand;
    public ChapterCfg Chapter;
    public int Level;
    public int[] MonsterNums;
    public bool HasShop;
    public bool HasFileSave;
    public bool IsMonsterInExit;
    public bool IsEliteMonsterInExit;
    public bool IsBoss;
    public bool IsDropEgg;

    public bool HasMonsterEgg;
    public String EggKey;
    public Grade EggGrade;
    public int TotolWallNum;

    public MPos birthPos;
    public bool hasExit;
    public MPos exitPos;
    public MPos shopPos;
    
    public ChapterLevelInfo()
    {
    }

    /// <summary>
    /// Returns null rather than throwing for any position outside 0..Width-1 by 0..Height-1.
    /// </summary>
    public StoneData GetStoneData(MPos pos)
    {
        if (pos.x < 0 || pos.x >= Width || pos.y < 0 || pos.y >= Height)
        {
            return null;
        }

        return Datas[pos.x, pos.y];
    }

    public bool IsValidPosition(MPos pos)
    {
        if(pos.x < 0 || pos.x >=this.Width || pos.y <0 || pos.y >= this.Height){
            return false;
        }
        return true;
    }
}
