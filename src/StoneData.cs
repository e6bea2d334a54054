/*
 * StoneData is the abstract base for board cells. Each cell carries a Pos and a State, and each
 * subclass adds its own fields and offers a static Build factory. The Is methods classify a cell
 * by its runtime type. WallData is further split by SubType into frame, door, wall and stone.
 * Cells built by these factories start with State UNCOVER unless a caller passes another state to
 * the overloads that accept one.
 */
using UnityEngine;

public class CommonData : StoneData
{
    /// <summary>
    /// Common, Item and Monster cells take an optional state. Exit, Shop and Wall cells are always
    /// built as UNCOVER.
    /// </summary>
    public static CommonData Build(MPos pos, StoneState state = StoneState.UNCOVER)
    {

        return new CommonData { Pos = pos, State = state };
    }
}

public class ExitData : StoneData
{
    public static ExitData Build(MPos pos)
    {

        return new ExitData { Pos = pos, State = StoneState.UNCOVER };
    }
}

public class ItemData : StoneData
{
    public ItemType SubType;
    public string ClassId;

    public static ItemData Build(MPos pos, ItemType itemType, StoneState state = StoneState.UNCOVER, string classId = "")
    {

        return new ItemData { Pos = pos, State = state, SubType = itemType, ClassId = classId };
    }
}

public class MonsterData : StoneData
{
    public int Level;
    public string ClassID;
    public Grade Grade;
    public string Skill;
    public bool HasKey;
    public bool HasExtBonus;
    public BoxType BoxType;
    public bool HasMonsterEgg;
    public string EggKey;

    /// <summary>
    /// Fields are assigned one by one. Passing Grade.NONE skips the assignment, so Build(pos)
    /// yields Grade.COMMON, while Build(pos, s, Grade.NONE) leaves Grade at its enum default.
    /// </summary>
    public static MonsterData Build(MPos pos, StoneState state = StoneState.UNCOVER, Grade grade = Grade.COMMON)
    {
        MonsterData data = new MonsterData();
        data.Pos = pos;
        data.State = state;
        if (grade != Grade.NONE)
        {
            data.Grade = grade;
        }

        return data;
    }
}

public class ShopData : StoneData
{
    public static ShopData Build(MPos pos)
    {

        return new ShopData { Pos = pos, State = StoneState.UNCOVER };
    }
}

public abstract class StoneData
{
    public MPos Pos { get; set; }
    public StoneState State;

    /// <summary>
    /// The constructor is protected, so only subclasses can create instances.
    /// </summary>
    protected StoneData()
    {
    }

    public bool IsCommonStone()
    {
        return this is CommonData;
    }

    public bool IsExitStone()
    {
        return this is ExitData;
    }

    /// <summary>
    /// This returns true only for a WallData with SubType FRAME; any other WallData or any other
    /// type gives false.
    /// </summary>
    public bool IsFrameStone()
    {
        if (this is WallData)
        {
            WallData data = (WallData)this;
            return data.SubType == WallType.FRAME;
        }

        return false;
    }

    public bool IsMonsterStone()
    {
        return this is MonsterData;
    }

    public bool IsItemStone()
    {
        return this is ItemData;
    }

    public bool IsShopStone()
    {
        return this is ShopData;
    }

    public bool IsDoorStone()
    {
        if (this is WallData)
        {
            WallData data = (WallData)this;
            return data.SubType == WallType.DOOR;
        }

        return false;
    }

    public bool IsWallStone()
    {
        if (this is WallData)
        {
            WallData data = (WallData)this;
            return data.SubType == WallType.WALL;
        }

        return false;
    }

    public bool IsStoneStone()
    {
        if (this is WallData)
        {
            WallData data = (WallData)this;
            return data.SubType == WallType.STONE;
        }

        return false;
    }

    /// <summary>
    /// This returns true for Common, Exit, Item, Monster and Shop cells, and false for every
    /// WallData whatever its SubType.
    /// </summary>
    public bool IsUseMagnifier()
    {
        return !(this is WallData);
    }

    public override string ToString()
    {
        // The "{0}\\{1}" format produces a single backslash, so a monster cell prints as
        // "MonsterData\" followed by its Pos.
        return string.Format("{0}\\{1}", GetType().Name, Pos);
    }
}

public class WallData : StoneData
{
    public WallType SubType;

    public static WallData Build(MPos pos, WallType wallType)
    {

        return new WallData { Pos = pos, State = StoneState.UNCOVER, SubType = wallType };
    }
}
