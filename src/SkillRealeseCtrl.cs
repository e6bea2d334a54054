/*
 * Drives one skill button in the fight UI. RefreshData shows the skill's icon, mana cost, level
 * lock and remaining cooldown; a tap tries to cast the skill and a long press opens SkillTipsDlg.
 * A tap must pass busy, liveness, cooldown and cost checks. It then sets the "useskill" busy
 * state, starts the cooldown and raises OnRealeseSkiilEvent to SkillTriggerMgr's handler with a
 * target, or lays select markers on nearby covered monsters. Cooldowns live in the static
 * CoolingSkill map, keyed by skill classId and shared by every button; UpdateCoolingSkill lowers
 * each positive count by one.
 */
using DG.Tweening;
using Mars.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class SkillRealeseCtrl : MonoBehaviour
{
    private string classId;
    public Text costText;
    public Image spriteImage;
    public GameObject waitRound;
    public GameObject lockPanel;
    private Button button;
    private LongPressEventTrigger longListener;
    /// <summary>
    /// Select markers made by CreateSelectMenu across all buttons; only DestroySeletes destroys
    /// them and empties the list.
    /// </summary>
    public static List<SelectMonsterBehaviour> allSelect = new List<SelectMonsterBehaviour>();
    /// <summary>
    /// Rounds of cooldown left per skill classId; an absent key or a value of 0 or less means the
    /// skill is ready.
    /// </summary>
    public static Dictionary<string, int> CoolingSkill = new Dictionary<string, int>();

    /// <summary>
    /// Raised with the skill id, the target behaviour and this button; OnClickSkill subscribes
    /// SkillTriggerMgr's handler before each raise.
    /// </summary>
    public event Action<string, MonoBehaviour, SkillRealeseCtrl> OnRealeseSkiilEvent;

    private void Start()
    {
        if (waitRound.activeSelf)
        {
            waitRound.SetActive(false);
        }

        // The Button and the long-press trigger live on the icon's object, not on this one.
        this.button = this.spriteImage.gameObject.GetComponent<Button>();
        this.button.onClick.AddListener(this.OnClickSkill);

        if (longListener == null)
        {
            longListener = button.GetComponent<LongPressEventTrigger>();
        }
        longListener.onLongPress.AddListener(OnLongPress);
    }

    public virtual void RefreshData(Dbase data)
    {
        this.classId = data.QueryString("classId");

        Sprite sprite = SpriteAtlasMgr.Instance.GetSprite(this.classId);
        if (sprite != null && this.spriteImage != null)
        {
            this.spriteImage.sprite = sprite;
        }

        // 开启等级
        Dbase skillInfo = SkillMgr.Instance.GetSkillInfo(classId);
        int openLevel = skillInfo.QueryInt("openLevel");
        // The skill unlocks once the chapter level reaches openLevel, so openLevel 5 unlocks at
        // level 5. Otherwise the panel is left as it is, and tapping it shows a tip naming the
        // skill and its opening level.
        if (openLevel <= Player.Curr.ChapterData.Level)
        {
            lockPanel.SetActive(false);
        }
        else
        {
            string skillName = skillInfo.QueryString("name");
            // One listener is kept on the panel and its handler replaced on each refresh, so
            // repeated refreshes do not stack tips.
            EventTriggerListener lockListener = lockPanel.GetComponent<EventTriggerListener>();
            if (lockListener == null) { lockListener = lockPanel.AddComponent<EventTriggerListener>(); }
            lockListener.onPointerClick.RemoveAllListeners();
            lockListener.onPointerClick.AddListener(delegate (PointerEventData obj) {
                TipsMgr.Instance.ShowSmallTip(string.Format("{0}技能将在{1}级开启！", skillName, openLevel));
            });
        }
        

        //魔法值
        int cost = SkillMgr.Instance.GetSkillCost(this.classId);
        int cooldown = 0;
        bool isCoolding = false;
        if (CoolingSkill.TryGetValue(this.classId, out cooldown))
        {
            isCoolding = cooldown > 0;
        }

        //冷却值
        if (waitRound != null && CoolingSkill.ContainsKey(classId))
        {
            var coolTime = CoolingSkill[classId];
            if (coolTime <= 0)
            {
                waitRound.SetActive(false);
            }
            else
            {
                // A positive count shows the panel too, so a rebuilt button still shows the
                // rounds left.
                waitRound.SetActive(true);
                waitRound.GetComponentInChildren<Text>().text = coolTime.ToString();
            }

        }

        costText.text = cost.ToString();
    }

    private void LoadMagic()
    {
        // Shows the full cooldown as the count at the moment of use, before any round has passed.
        int roundCoolTime = SkillMgr.Instance.GetCoolTime(this.classId);

        waitRound.SetActive(true);

        Text validRoundText = waitRound.GetComponentInChildren<Text>();
        validRoundText.text = roundCoolTime.ToString();
    }

    private void OnClickSkill()
    {
        // No cast while another skill use is pending, and only while the fight state is set.
        if (BusyMgr.Instance.CheckBusyState("useskill"))
        {
            return;
        }
        if (!BusyMgr.Instance.CheckBusyState("fight"))
        {
            return;
        }

        MPos mpos = FightMgr.Instance.fightPos;

        var monsterBehav = SweeperMgr.Instance.GetMonsterBehaviour(mpos);

        // The player and the monster at the current fight position must both be alive.
        if (!PlayerMgr.Instance.fightData.IsAlive() || !monsterBehav.FightData.IsAlive())
        {
            return;
        }

        //是否在冷却中
        int cooldown = 0;
        bool isCoolding = false;
        // A missing key leaves cooldown at 0, so a skill never used counts as not cooling.
        if (CoolingSkill.TryGetValue(classId, out cooldown))
        {
            isCoolding = cooldown > 0;
        }

        if (isCoolding)
        {
            DropLifeBehaviour.Create("冷却中！", SweeperMgr.Instance.ManBehaviour.transform.position, 2,DropTextType.COMMON);
            return;
        }

        // Set before the cost check; IsEnoughToRelease and CreateSelectMenu clear it again when
        // they stop the cast.
        BusyMgr.Instance.SetBusyState("useskill");

        int skillRange = SkillMgr.Instance.GetSkillRange(this.classId);
        int skillAttackNumber = SkillMgr.Instance.GetSkillAttackNumber(classId);
        AttackObjectType attacktype = SkillMgr.Instance.GetSkillAttackObj(this.classId);

        // A failure here leaves the cooldown unstarted, because LoadMagic and AddCoolingSkill run
        // only after this check.
        if (!this.IsEnoughToRelease())
        {
            return;
        }

        if (BusyMgr.Instance.CheckBusyState("fight"))
        {
            LoadMagic();
            AddCoolingSkill(classId);
            // Skills with several targets pass this button as the target; single-target skills
            // pass the monster at the fight position.
            if (skillAttackNumber > 1)
            {
                // Removing before adding keeps exactly one subscription of SkillTriggerMgr's
                // handler, however often the skill is cast.
                this.OnRealeseSkiilEvent -= SkillTriggerMgr.Instance.OnRealeseSkiilEvent;
                this.OnRealeseSkiilEvent += SkillTriggerMgr.Instance.OnRealeseSkiilEvent;
                if (this.OnRealeseSkiilEvent != null)
                {
                    this.OnRealeseSkiilEvent.Invoke(this.classId, this, this);
                }
            }
            else
            {
                this.OnRealeseSkiilEvent -= SkillTriggerMgr.Instance.OnRealeseSkiilEvent;
                this.OnRealeseSkiilEvent += SkillTriggerMgr.Instance.OnRealeseSkiilEvent;
                if (this.OnRealeseSkiilEvent != null)
                {
                    this.OnRealeseSkiilEvent.Invoke(this.classId, monsterBehav, this);
                }
            }
        }
        else
        {
            // Without the fight state, a single-target FOE skill lays select markers instead of
            // firing now, and OWN skills target the player's own character.
            if (attacktype == AttackObjectType.FOE)
            {
                if (skillAttackNumber > 1)
                {
                    this.OnRealeseSkiilEvent -= SkillTriggerMgr.Instance.OnRealeseSkiilEvent;
                    this.OnRealeseSkiilEvent += SkillTriggerMgr.Instance.OnRealeseSkiilEvent;
                    if (this.OnRealeseSkiilEvent != null)
                    {
                        this.OnRealeseSkiilEvent.Invoke(this.classId, this, this);
                    }
                }
                else
                {
                    this.CreateSelectMenu(skillRange);
                }
            }
            else if (attacktype == AttackObjectType.OWN)
            {
                this.OnRealeseSkiilEvent -= SkillTriggerMgr.Instance.OnRealeseSkiilEvent;
                this.OnRealeseSkiilEvent += SkillTriggerMgr.Instance.OnRealeseSkiilEvent;
                if (this.OnRealeseSkiilEvent != null)
                {
                    this.OnRealeseSkiilEvent.Invoke(this.classId, SweeperMgr.Instance.ManBehaviour, this);
                }
            }
        }
    }

    private void OnLongPress()
    {
        DlgMgr.Instance.OpenDlg("SkillTipsDlg", this.classId);
    }

    private bool IsEnoughToRelease()
    {
        bool isEnough =false;
        int hitLife = 0;
        int cost = SkillMgr.Instance.GetSkillCost(this.classId);
        int costProperyRate = SkillMgr.Instance.GetSkillAttributeCost(this.classId);
        SkillCostType costType = SkillMgr.Instance.GetSkillCostType(this.classId);

        // This method only checks; neither mana nor life is deducted here. Mana must cover the
        // cost first, then life costs are checked as a percentage using integer division.
        if (PlayerMgr.Instance.fightData.mana >= cost)
        {
            switch (costType)
            {
                case SkillCostType.LIFE:
                    // For example, life 150 at rate 30 gives 4500 / 100 = 45, and 150 > 45 passes.
                    // Life 7 at rate 10 gives 0, so any positive life passes.
                    hitLife = PlayerMgr.Instance.fightData.life * costProperyRate / 100;
                    isEnough = PlayerMgr.Instance.fightData.life > hitLife;
                    break;
                case SkillCostType.MAXLIFE:
                    // The percentage is taken of max life but compared with current life: max 200
                    // at rate 50 gives 100, so life 90 fails and shows the life tip.
                    hitLife = PlayerMgr.Instance.fightData.GetCurrentAttribute(FightData.MAXLIFE) * costProperyRate / 100;
                    isEnough = PlayerMgr.Instance.fightData.life > hitLife;
                    break;
                default:
                    isEnough = true;
                    break;
            }
            if (!isEnough)
            {
                BusyMgr.Instance.ClearBusyState("useskill");
                DropLifeBehaviour.Create("生命值不足！", SweeperMgr.Instance.ManBehaviour.transform.position, 2,DropTextType.COMMON,isPlayer:true);
                return false;
            }
        }
        else
        {
            BusyMgr.Instance.ClearBusyState("useskill");
            DropLifeBehaviour.Create("魔法值不足！", SweeperMgr.Instance.ManBehaviour.transform.position, 2, DropTextType.COMMON, isPlayer: true);
            return false;
        }

        return true;
    }

    private void CreateSelectMenu(int range)
    {
        // Each position in range that holds a covered monster with life above 0 gets a FightButton
        // marker in front of it (local z -1), tagged with this skill and that position.
        List<MPos> allMpos = SweeperMgr.Instance.GetRangeMpos(range);

        foreach(MPos pos in allMpos)
        {
            var stone = SweeperMgr.Instance.MapBehaviour.GetStone(pos);

            if (stone is MonsterBehaviour)
            {
                var monsterBehav = (MonsterBehaviour)stone;
                if (monsterBehav.State == StoneState.COVERED && monsterBehav.FightData.life>0)
                {
                    GameObject prefab = Resources.Load("animators/CombatEffects/FightButton") as GameObject;
                    GameObject obj = GameObject.Instantiate(prefab);
                    ItweenUtils.SetParent(obj, monsterBehav.ShowMonster);
                    obj.transform.localPosition = new Vector3(0, 0, -1);
                    // The monster keeps a reference to its marker, and the marker carries the
                    // skill key and the position.
                    monsterBehav.selectObject = obj.GetComponent<SelectMonsterBehaviour>();
                    monsterBehav.selectObject.skillKey = this.classId;
                    monsterBehav.selectObject.pos = pos;
                    allSelect.Add(monsterBehav.selectObject);
                }
            }

        }
        // allSelect may still hold markers from earlier calls, since only DestroySeletes empties
        // it. With no markers at all, the cast is dropped by clearing "useskill".
        if (allSelect.Count <= 0)
        {
            BusyMgr.Instance.ClearBusyState("useskill");
        }
    }

    public static void DestroySeletes()
    {
        foreach(var m in allSelect)
        {
            Destroy(m.gameObject);
        }

        // A fresh list replaces the old one instead of clearing it.
        allSelect = new List<SelectMonsterBehaviour>();
    }

    public static void AddCoolingSkill(string key)
    {
        int coolTime = SkillMgr.Instance.GetCoolTime(key);
        int cooldown = -1;
        // An existing entry of 0 or more is reset to the full cool time, a negative entry is left
        // alone, and a new key is added.
        if (CoolingSkill.TryGetValue(key, out cooldown))
        {
            if (cooldown >= 0)
            {
                CoolingSkill[key] = coolTime;
            }
        }
        else
        {
            CoolingSkill.Add(key, coolTime);
        }
    }

    public static void UpdateCoolingSkill()
    {
        List<string> coolingskills = new List<string>();
        // Keys are gathered first because assigning through the indexer while enumerating the
        // dictionary would make the enumerator throw. For example, a cool time of 3 reads 2, 1, 0
        // over three calls and then stays at 0.
        foreach (var kv in CoolingSkill)
        {
            if (kv.Value > 0)
            {
                coolingskills.Add(kv.Key);
            }
        }
        foreach (var key in coolingskills)
        {
            CoolingSkill[key] -= 1;
        }
    }
}
