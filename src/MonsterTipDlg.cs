/*
 * Shows a details popup for the monster passed in as the open argument. Init fetches the UI
 * outlets by name, then RefreshDlg fills the stat texts from the monster's FightData, each shown
 * as a base value plus its ext value. It reads the description and skill from a boss or monster
 * record and spawns the monster's DragonBones model. CreateBoneAnim must run before any click,
 * because it sets boneGo and adds the click listener. Clicking plays the roar animation once, and
 * the BackToStand coroutine checks every frame until it ends, then restarts standby.
 */
using DG.Tweening;
using DragonBones;
using Mars.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
/// <summary>
/// 怪物详情Dlg
/// </summary>
public class MonsterTipDlg : DlgBehaviour
{
    private Text NameText;
    private Text AttackText;
    private Text DefendText;
    private Text PenetratedText;
    private Text HitrateText;
    private Text DodgeText;
    private Text CritText;
    private Text TenacityText;
    private Text RealInjureText;
    private Text PhaseDescText;
    private Text PhaseText;
    private Text PhaseDefendDescText;
    private Text PhaseDefendText;
    private Text ContentPanel;
    private Text SkillNameText;
    private Text DesText;
    private Text GradeText;
    private Text LifeText;
    private RectTransform SkillPanel;
    private Image LifeImage;
    private Transform MonsterBone;
    /// <summary>
    /// The monster on display, cast from OpenArgs in Init; RefreshDlg closes the dialog at once if
    /// it is null.
    /// </summary>
    private MonsterBehaviour monster;
    /// <summary>
    /// Armature component of the spawned model, set in CreateBoneAnim and later used by the click
    /// handler and the coroutine.
    /// </summary>
    private UnityArmatureComponent boneGo;

    protected override MaskType GetMaskType()
    {
        return MaskType.All;
    }

    public override void Init()
    {
        // A null OpenArgs casts to null, and RefreshDlg then closes the dialog; an argument of
        // another type throws InvalidCastException here.
        this.monster = (MonsterBehaviour)OpenArgs;

        NameText = GetOutlet<Text>("NameText");
        AttackText = GetOutlet<Text>("AttackText");
        DefendText = GetOutlet<Text>("DefendText");
        PenetratedText = GetOutlet<Text>("PenetratedText");
        HitrateText = GetOutlet<Text>("HitrateText");
        DodgeText = GetOutlet<Text>("DodgeText");
        CritText = GetOutlet<Text>("CritText");
        TenacityText = GetOutlet<Text>("TenacityText");
        RealInjureText = GetOutlet<Text>("RealInjureText");
        PhaseDescText = GetOutlet<Text>("PhaseDescText");
        PhaseText = GetOutlet<Text>("PhaseText");
        PhaseDefendText = GetOutlet<Text>("PhaseDefendText");
        ContentPanel = GetOutlet<Text>("ContentPanel");
        LifeText = GetOutlet<Text>("LifeText");
        DesText = GetOutlet<Text>("DesText");
        GradeText = GetOutlet<Text>("GradeText");
        SkillNameText = GetOutlet<Text>("SkillNameText");
        LifeImage = GetOutlet<Image>("LifeImage");
        MonsterBone = GetOutlet<Transform>("MonsterBone");
        SkillPanel = GetOutlet<RectTransform>("SkillPanel");
        PhaseDefendDescText = GetOutlet<Text>("PhaseDefendDescText");

        // All outlets have to be fetched before this call, since RefreshDlg writes to them.
        RefreshDlg();
    }

    private void RefreshDlg()
    {
        if (monster == null)
        {
            Close();
            return;
        }

        Dbase info;

        // Bosses read their record from BossMgr's chapter boss table and every other grade from
        // MonsterMgr; both are looked up by ClassId and later read for "desc" and "buffs".
        if (monster.Grade == Grade.BOSS)
        {
            info = BossMgr.Instance.GetChapterBoss(monster.ClassId);
        }
        else
        {
            info = MonsterMgr.Instance.GetMonsterInfo(monster.ClassId);
        }

        NameText.text = MonsterMgr.Instance.GetMonsterName(monster.ClassId);
        GradeText.text = monster.Grade.GetDescription();
        // Every stat shows base plus ext, e.g. attack 120 and ext_attack 30 display "150".
        AttackText.text = (monster.FightData.attack + monster.FightData.ext_attack).ToString();
        DefendText.text = (monster.FightData.phy_defend + monster.FightData.ext_phyDefend).ToString();
        PenetratedText.text = (monster.FightData.penetrated + monster.FightData.ext_penetrated).ToString();
        HitrateText.text = (monster.FightData.hitrate + monster.FightData.ext_hitrate).ToString();
        DodgeText.text = (monster.FightData.dodge + monster.FightData.ext_dodge).ToString();
        TenacityText.text = (monster.FightData.tenacity + monster.FightData.ext_tenacity).ToString();
        CritText.text = (monster.FightData.crit + monster.FightData.ext_crit).ToString();
        RealInjureText.text = (monster.FightData.realInjury + monster.FightData.ext_realInjury).ToString();
        DesText.text = info.QueryString("desc");

        //类型
        foreach (KeyValuePair<string, int> kv in monster.FightData.phaces)
        {
            // Only positive entries show. A key found in PHASENAME fills the phase row, and one
            // found only in PHASEDEFENDNAME fills the defend row. With several matches, the last
            // one enumerated wins, since each match overwrites the same two texts.
            if (kv.Value > 0)
            {
                if (FightData.PHASENAME.ContainsKey(kv.Key))
                {
                    PhaseDescText.text = FightData.PHASENAME[kv.Key] + ":";
                    PhaseText.text = kv.Value.ToString();
                }
                else if (FightData.PHASEDEFENDNAME.ContainsKey(kv.Key))
                {
                    PhaseDefendDescText.text = FightData.PHASEDEFENDNAME[kv.Key] + ":";
                    PhaseDefendText.text = kv.Value.ToString();
                }
            }
        }

        // Max life adds ext_maxLife but current life has no ext part, e.g. life 80, max_life 100
        // and ext_maxLife 20 show "80/120".
        LifeText.text = string.Format("{0}/{1}", monster.FightData.life, monster.FightData.max_life + monster.FightData.ext_maxLife);

        CreateBoneAnim();

        string[] skillInfo = GetSkillInfo(info);

        // An empty skill name means no buff record matched, so the panel is hidden and the dialog
        // moves down by half the panel height, e.g. a height of 200 lowers it by 100.
        if (string.IsNullOrEmpty(skillInfo[0]))
        {
            SkillPanel.gameObject.SetActive(false);

            Vector3 pos = transform.localPosition;
            pos.y -= SkillPanel.sizeDelta.y / 2;
            transform.localPosition = pos;
        }
        else
        {
            SkillNameText.text = skillInfo[0];
            ContentPanel.text = skillInfo[1];
        }
    }

    /// <summary>
    /// Returns the name and description of the first id in the comma-separated "buffs" field that
    /// BuffsMgr has a record for, skipping empty and unknown ids; if none matches, both elements
    /// are string.Empty, and the array always has two elements.
    /// </summary>
    private string[] GetSkillInfo(Dbase db)
    {
        string[] buffs = db.QueryString("buffs").Split(',');
        // An empty field splits into a single empty entry, which the loop skips.
        if (buffs.Length > 0)
        {
            foreach (string buff in buffs)
            {
                if (string.IsNullOrEmpty(buff))
                {
                    continue;
                }

                Dbase buffInfo = BuffsMgr.Instance.GetBuffInfo(buff);

                if (buffInfo != null)
                {
                    string skillName = BuffsMgr.Instance.GetBuffName(buff);
                    string skillInfo = BuffsMgr.Instance.GetBuffDesc(buff);

                    return new string[] { skillName, skillInfo };
                }
                else
                {
                    continue;
                }
            }
        }

        return new string[] { string.Empty, string.Empty };
    }

    /// <summary>
    /// Loads the prefab at the monster's resource path, instantiates it under MonsterBone, then
    /// sets its scale, offset and sorting order. It starts standby, hides the model's child Canvas
    /// and makes MonsterBone clickable.
    /// </summary>
    private void CreateBoneAnim()
    {
        var ownerPath = MonsterMgr.Instance.GetMonsterPath(monster.ClassId);
        GameObject ownerRes = Resources.Load(ownerPath) as GameObject;
        GameObject ownerGo = GameObject.Instantiate(ownerRes);
        ItweenUtils.SetParent(ownerGo, MonsterBone);
        ownerGo.transform.localScale = new Vector3(100.0f, 100.0f, 100.0f);
        ownerGo.transform.localPosition = new Vector3(0, -50.0f, 0);

        boneGo = ownerGo.GetComponent<UnityArmatureComponent>();
        boneGo.sortingMode = SortingMode.SortByOrder;
        boneGo.sortingOrder = 30;
        boneGo.animation.Play("standby", -1);

        //隐藏Canvas
        Transform canvas = ownerGo.transform.Find("Canvas");
        // The prefab needs a direct child named Canvas; otherwise Find returns null and this line
        // throws.
        canvas.gameObject.SetActive(false);

        // The collider and the listener go on MonsterBone, not on the spawned model, so a click
        // anywhere on the collider triggers the roar.
        BoxCollider2D bc = MonsterBone.gameObject.AddComponent<BoxCollider2D>();
        bc.offset = new Vector2(0, 0.5f);

        EventTriggerListener eventTrigger = MonsterBone.gameObject.AddComponent<EventTriggerListener>();
        eventTrigger.onPointerClick.AddListener(ChangeToRoar);
    }

    private void ChangeToRoar(PointerEventData eventData)
    {
        // Roar plays once; BackToStand then puts the model back to standby when it ends.
        boneGo.animation.Play("roar", 1);
        StartCoroutine(BackToStand());
    }

    /// <summary>
    /// yield return 0 waits one frame, so isPlaying is checked each frame until the roar stops;
    /// then standby restarts and the coroutine ends.
    /// </summary>
    private IEnumerator BackToStand()
    {
        while (true)
        {
            if (boneGo.animation.isPlaying)
            {
                yield return 0;
            }
            else
            {
                boneGo.animation.Play("standby", -1);
                break;
            }
        }
    }
}
