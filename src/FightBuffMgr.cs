/*
 * Applies damaging buffs to the player or to a monster on the sweeper map: each buff that BuffsMgr
 * reports as damaging deals its damage once and is then removed. Damage is the target's named
 * attribute times the buff's percent over 100, plus a flat amount.
 */
using System.Collections.Generic;
using UnityEngine;

public class FightBuffMgr
{
    public static FightBuffMgr Instance = new FightBuffMgr();
    public FightBuffMgr() { }
    //因指导者buff导致的的掉血
    public void ExcuteMeBuffs()
    {
        // Iterates a copy because ExcuteBuffs removes each applied buff from the live dictionary,
        // and changing a Dictionary while enumerating it throws.
        Dictionary<string, int> buffs = new Dictionary<string, int>(PlayerMgr.Instance.fightData.buffs);
        foreach (var key in buffs)
        {
            if (BuffsMgr.Instance.CheckBussIsDamage(key.Key))
            {
                // MPos(0, 0) sends ExcuteBuffs down its player branch.
                ExcuteBuffs(key.Key, new MPos(0, 0));
            }
        }
    }

    //因指导者buff导致的的掉血
    public void ExcuteMonsterBuffs(MPos pos)
    {
        // A stone that is not a monster is ignored.
        StoneBehaviour stoneBehaviour = SweeperMgr.Instance.MapBehaviour.GetStone(pos);
        //检测石头是否是怪物
        if (stoneBehaviour is MonsterBehaviour)
        {
            MonsterBehaviour monsterBehaviour = (MonsterBehaviour)stoneBehaviour;
            Dictionary<string, int> buffs = new Dictionary<string, int>(monsterBehaviour.FightData.buffs);
            foreach (var key in buffs)
            {
                if (BuffsMgr.Instance.CheckBussIsDamage(key.Key))
                {
                    ExcuteBuffs(key.Key, pos);
                }
            }
        }
    }

    //因指导者buff导致的的掉血
    public void ExcuteBuffs(string key, MPos pos)
    {
        Dbase info = BuffsMgr.Instance.GetBuffInfo(key);
        int alwaysDamageValue = info.QueryInt("damage");
        int alwaysDamagePercent = info.QueryInt("percent");
        string attribute = info.QueryString("attribute");

        // Only a position with both coordinates nonzero targets a monster; any position with a
        // zero coordinate targets the player.
        if (pos.x != 0 && pos.y != 0)
        {
            StoneBehaviour stoneBehaviour = SweeperMgr.Instance.MapBehaviour.GetStone(pos);
            //检测石头是否是怪物
            if (stoneBehaviour is MonsterBehaviour)
            {
                MonsterBehaviour monsterBehaviour = (MonsterBehaviour)stoneBehaviour;
                int attrValue = monsterBehaviour.FightData.GetAttributeData(attribute);
                // Integer arithmetic: attribute 200, percent 5 and flat 3 give 200*5/100 = 10,
                // plus 3, so 13.
                int value = attrValue * alwaysDamagePercent / 100 + alwaysDamageValue;
                monsterBehaviour.FightData.DoDamage(value);
                // The buff is removed after this one hit, so each call deals its damage only once.
                monsterBehaviour.FightData.RemoveBuff(key);
                DropLifeBehaviour.Create(info.QueryString("name"), monsterBehaviour.transform.position, 2, DropTextType.COMMON);
            }
        }
        else
        {
            int attrValue = PlayerMgr.Instance.fightData.GetAttributeData(attribute);
            int value = attrValue * alwaysDamagePercent / 100 + alwaysDamageValue;
            PlayerMgr.Instance.fightData.DoDamage(value);
            PlayerMgr.Instance.fightData.RemoveBuff(key);
            DropLifeBehaviour.Create(info.QueryString("name"), SweeperMgr.Instance.playerGo.transform.position, 2, DropTextType.COMMON);
        }
    }

}
