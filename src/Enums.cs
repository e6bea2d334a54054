using Mars.Core;

public enum Grade
{
    NONE = -1,
    [EnumDescription("普通")] COMMON = 0,
    [EnumDescription("稀有")] RARE = 1,
    [EnumDescription("精英")] ELITE = 2,
    [EnumDescription("首领")] BOSS = 3,
    MAX = 4,
}

public enum EquipQuality { WHITE = 0, BLUE = 1, PURPLE = 2, ORANGE = 3 }

public enum MasteryType
{
    [EnumDescription("不限")] NONE = 0,
    [EnumDescription("勇士")] WARRIOR = 1,
    [EnumDescription("猎人")] HUNTER = 2,
    [EnumDescription("法师")] MAGE = 3,
}

/// <summary>UNCOVER: still hidden; COVERED: flipped open; DESTORY: cleared.</summary>
public enum StoneState { UNCOVER = 0, COVERED = 1, DESTORY = 2 }

public enum GDirection { UP, DOWN, LEFT, RIGHT, LEFTUP, LEFTDOWN, RIGHTUP, RIGHTDOWN, INVALID }

public enum ItemType { MAGNIFIER, BOMB, PICKAKE, KEY, COIN, LIFE, MANA, TREASURE, EXP, EGG }

public enum BoxType { NONE = 0, COMMON = 1, SENIOR = 2 }

public enum WallType { FRAME, STONE, DOOR, WALL, WALLA, WALLB }

public enum DropTextType { COMMON, DAMAGE, MONEY, EXP }

/// <summary>The eggs table's type column; 0 lays the egg on a map tile.</summary>
public enum DropType { MONSTER = 1 }

/// <summary>The chaptersbonus table's direction column.</summary>
public enum ChapterBonusType { ITEMDIRECTION = 1, ATTRIBUTEDIRECTION = 2 }

public enum FightDataType { MONSTER = 0, PARTNER = 1 }

public enum FightResultType { WIN, LOST, FLEE }

/// <summary>The buffs table's type column; 1 (changes attributes) and 2 (damage) are read as ints by BuffsMgr.</summary>
public enum BuffType { UNACTION = 3, SKILL = 4 }

/// <summary>The skills table's type column.</summary>
public enum AttackObjectType { NONE = 0, OWN = 1, FOE = 2 }

/// <summary>The skills table's costType column.</summary>
public enum SkillCostType { MANA = 0, LIFE = 1, MAXLIFE = 2, MAXMANA = 3 }

/// <summary>The strengthcost table's costType column.</summary>
public enum CostType { COIN = 1 }

public enum EquipAttributeType { ATTACk, DEFEND }

public enum TipsType { ALERT, CONFIRM }

/// <summary>Each member's value is the number of a ScriptMgr.ScriptNNNNN method.</summary>
public enum ScriptAlias { }

/// <summary>The props table's type column. quality, base_attribute and consume are DataSaveMgr's names.</summary>
public enum PropType
{
    Equip = 1, Item = 2, Material = 3,
    quality = Equip, base_attribute = Material, consume = Item,
}

namespace Mars.Core
{
    /// <summary>Stored equipment types 1..6; BackPackDlg's slot names share their values.</summary>
    public enum EquipType
    {
        [EnumDescription("武器")] ARMS = 1,
        [EnumDescription("头部")] HAT = 2,
        [EnumDescription("护甲")] CLOTHES = 3,
        [EnumDescription("鞋子")] SHOES = 4,
        [EnumDescription("项链")] NECKLACE = 5,
        [EnumDescription("戒子")] RING = 6,
        [EnumDescription("武器")] Weapon = ARMS,
        [EnumDescription("头部")] Helmet = HAT,
        [EnumDescription("护甲")] Cloth = CLOTHES,
        [EnumDescription("鞋子")] Shoe = SHOES,
        [EnumDescription("项链")] Neckalce = NECKLACE,
        [EnumDescription("戒子")] Girdle = RING,
        Trousers = 7,
        Stick = 8,
    }
}
