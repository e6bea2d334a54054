/*
 * Drives one board cell that holds a monster. ChangeState moves its data through UNCOVER, COVERED
 * and DESTORY, then calls SetFindPathScore and RefreshStone. Entering COVERED builds the monster
 * armature, health bar and key or chest marker once. Entering DESTORY tears them down and leaves a
 * tombstone or a chest. The refresh runs at once, or after a short pulse animation when isIsolate
 * is set. The Generate*Bonus methods hand out rewards through BonusMgr and are called from outside
 * once the monster is beaten.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mars.Core;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class MonsterBehaviour : StoneBehaviour {

	/// <summary>
	/// Combat stats for this monster. ReSetData rebuilds them at full strength, and the DESTORY
	/// refresh sets life to 0.
	/// </summary>
	private FightData fightData;
	/// <summary>
	/// The instantiated armature prefab. RefreshStone creates it the first time the monster reaches
	/// COVERED, and the DESTORY refresh or Cleanup destroys it.
	/// </summary>
	public GameObject ShowMonster { get; private set; }
	public SelectMonsterBehaviour selectObject { get; set; }
	private GameObject showTombstone;
	public bool IsHideMonster;
	public int Level { 
        get{ 
            return MonsterData.Level;
        }
    }
	public string ClassId {
		get {
			return MonsterData.ClassID;
		}
	}
    public Grade Grade {
        get {
            return MonsterData.Grade;
        }
    }

	private MonsterData MonsterData {
		get {
			return (MonsterData)Data;
		}
	}

	public event System.Action<MonsterBehaviour> OnAliveEvent;
	public event System.Action<MonsterBehaviour> OnApperaEvent;
	public event System.Action<MonsterBehaviour> OnAttackEvent;
	public event System.Action<MonsterBehaviour> OnDefendEvent;
	public event System.Action<MonsterBehaviour> OnDeathEvent;

	private DragonBones.UnityArmatureComponent boneGo;
	private GameObject bloodGameObject;
	private GameObject LifeImageObject;
    private Text LifeText;
    private Transform BuffPanel;
    public bool HasMask;
    /// <summary>
    /// The running ProcessMonsterRoar loop. It is held so StopRoar can end it before a new one
    /// starts, so at most one roar loop runs per monster.
    /// </summary>
    private Coroutine roarCoroutine;

    /// <summary>
    /// The chest prefab instance left where a chest-carrying monster died. GenerateBoxEquipBonus
    /// and Cleanup remove it.
    /// </summary>
    private GameObject BoxOb;
    /// <summary>
    /// Set when death should leave a chest instead of a tombstone. GenerateBoxEquipBonus clears it
    /// once the chest pays out.
    /// </summary>
    public bool IsBoxState;
    public bool HasKey { 
		get {
			return MonsterData.HasKey;
		}
	}
	public bool HasExtBonus {
		get {
			return this.MonsterData.HasExtBonus;
		}
	}
	public BoxType BoxType {
		get {
			return this.MonsterData.BoxType;
		}
	}
	public bool HasMonsterEgg { 
		get {
			return this.MonsterData.HasMonsterEgg;
		}
	}
	
	public string EggKey {
		get {
			return this.MonsterData.EggKey;
		}
	}
    public FightData FightData { 
		get {
			return this.fightData;
		}
		set {
			this.fightData = value;
		}
	}

   
    /// <summary>
    /// Maps grade to a small weight: COMMON gives 1, RARE gives 2, and ELITE, BOSS or any other
    /// grade gives 3.
    /// </summary>
    public int TipValue
    {
        get
        {
            switch (Grade)
            {
                case Grade.COMMON:
                    return 1;
                case Grade.RARE:
                    return 2;
                case Grade.ELITE:
                case Grade.BOSS:
                default:
                    return 3;
            }          
        }
    }
    /// <summary>
    /// Destroys the objects this component spawned outside the base stone before the base class
    /// tidies up.
    /// </summary>
    public override void Cleanup()
	{
		if(this.showTombstone != null) {
			GameObject.Destroy(this.showTombstone);
			this.showTombstone = null;
		}
		if(this.ShowMonster != null) {
			GameObject.Destroy(this.ShowMonster);
			this.ShowMonster = null;
		}
        if (BoxOb != null)
        {
            GameObject.Destroy(BoxOb);
            BoxOb = null;
        }
        base.Cleanup();
	}
    /// <summary>
    /// Fetches the class record again for the current ClassId and Level and rebuilds FightData at
    /// Pos. This drops earlier damage, and the bar is hidden until ShowBloodGameObject runs.
    /// </summary>
    public void ReSetData()
    {
        Dbase dbase = MonsterMgr.Instance.GetMonsterByClassId(ClassId, Level);
        fightData = new FightData(dbase, Pos, 0, 0);
        HideBloodGameObject();
    }
	/// <summary>
	/// Works out the next state. Boom destroys from any state. Pick only reveals, moving UNCOVER to
	/// COVERED. A plain change steps UNCOVER to COVERED, then COVERED to DESTORY. Any call that
	/// changes nothing returns before path scores or visuals are touched.
	/// </summary>
	public override void ChangeState(bool isBoom = false, bool isPick = false, bool isIsolate = false)
	{
        HasMask = isIsolate;
		if (isBoom) {
			// A showing monster that carries a chest leaves a chest instead of a tombstone.
			if(BoxType != BoxType.NONE && State == StoneState.COVERED)
            {
                IsBoxState = true;
            }
            if(State == StoneState.DESTORY)
			{
				return;
			}
			// A boom on an UNCOVER monster also lands here, but leaves no chest, because
			// IsBoxState is only set from COVERED.
			State = StoneState.DESTORY;
        } else if (isPick) {
			if(State == StoneState.UNCOVER)
			{
				State = StoneState.COVERED;
			}
			else{
				return;
			}
		} else {
			if (State == StoneState.UNCOVER) {
				State = StoneState.COVERED;
			} else if (State == StoneState.COVERED) {
				State = StoneState.DESTORY;
                // On a normal kill, a hidden monster never leaves a chest, even if it carries one.
                if (BoxType != BoxType.NONE && !isHide)
                {
                    IsBoxState = true;
                }
            }else{
                return;
            }
        }
        SetFindPathScore ();
        RefreshStone (isIsolate);
		// With isIsolate the refresh waits for the pulse animation, so the tombstone sprite set
		// here is shown first. The delayed DESTORY refresh then sets it again and moves the
		// sprite.
		if (isBoom && IsBoxState == false) {
			SetSpriteImage(MonsterMgr.GetTumbStonePath(Grade));
		}
	}
    public bool isHide;
    public void ShowBloodGameObject()
    {
        if(bloodGameObject != null)
        {
            bloodGameObject.SetActive(true);
        }
    }
    public void HideBloodGameObject()
    {
        if (bloodGameObject != null)
        {
            bloodGameObject.SetActive(false);
        }
    }
	/// <summary>
	/// Applies damage to the shared FightData, then redraws the bar so its fill matches the new
	/// life.
	/// </summary>
	public void DoDamage(int damage)
    {
        FightData.DoDamage(damage);  
		RefreshBlood ();
    }
    /// <summary>
    /// Fill is life over max life. For example, life 30 with max 120 gives a fill of 0.25 and the
    /// text "30/120". Only BOSS monsters get LifeText. When the bar does not exist yet,
    /// RefreshStone is tried first, because on a COVERED monster it loads the bar.
    /// </summary>
    public void RefreshBlood()
    {
        float max_Life = fightData.max_life;
        float life = fightData.life;
        float d = life / max_Life;
        if(LifeImageObject == null)
        {
            RefreshStone();
        }
		if(MonsterData.State == StoneState.DESTORY) {
			return;
		}
		LifeImageObject.GetComponent<Image> ().fillAmount = d;
        if (LifeText != null)
        {
            LifeText.text = string.Format("{0}/{1}", life, max_Life);
        }      
    }
    public bool isPlayIsolateAnimation;
	 
    /// <summary>
    /// Rebuilds the buff icons. Old children are removed, then one clickable icon is added per buff
    /// whose value is zero or more, using the buff key as both sprite name and dialog argument.
    /// </summary>
    public void RefreshBuffPanel()
    {
        foreach(Transform child in BuffPanel)
        {
            Destroy(child.gameObject);
        }
        Dictionary<string, int> buffs = fightData.buffs;
        foreach(var buff in buffs)
        {
            if (buff.Value < 0)
            {
                continue;
            }
            GameObject go = new GameObject();
            Image im = go.AddComponent<Image>();
            im.sprite = SpriteAtlasMgr.Instance.GetSprite(buff.Key);
            go.name = buff.Key;
            go.SetParent(BuffPanel);
            Button bt = go.AddComponent<Button>();
            bt.onClick.AddListener(()=> { OnClickBuff(go, buff.Key); });
        }
    }

    void OnClickBuff(GameObject go, string key)
    {
        DlgMgr.Instance.OpenDlg("SkillTipsDlg", key);
    }
	/// <summary>
	/// A living, shown monster (COVERED) blocks the path. A dead one scores as an open cell, and an
	/// unrevealed one keeps the unrevealed score.
	/// </summary>
	public override void SetFindPathScore() {
		switch (State) {
		case StoneState.DESTORY:
			Map.SetFindPathScore (Pos, Utils.COVER_FIND_PATH_SCORE);
			break;
		case StoneState.UNCOVER:
			Map.SetFindPathScore (Pos, Utils.UNCOVER_FIND_PATH_SCORE);
			break;
		case StoneState.COVERED:
			Map.SetFindPathScore (Pos, Utils.OBSTACLE_FIND_PATH_SCORE);
			break;
		}
	}

	/// <summary>
	/// Clicks are ignored during a fight, on dead or missing data, or while isSign is set. A masked
	/// monster spends its first click on removing the mask and redrawing. Only a later click starts
	/// the fight.
	/// </summary>
	public override void OnPointerClick(PointerEventData eventData)
	{
		if (BusyMgr.Instance.CheckBusyState ("fight")) {
			return;
		}
		if(MonsterData == null || MonsterData.State == StoneState.DESTORY || isSign) {
			return;
		}
        if(HasMask)
        {
            HasMask = false;
            RefreshStone();
            return;
        }
        SweeperMgr.Instance.ProcessFightMonster(this);
	}
	/// <summary>
	/// Maps the action to a DragonBones animation name, with unknown types falling back to standby.
	/// The armature faces right only when the direction is not LEFT. A playTimes of 0 loops forever
	/// and 1 plays once. The click collider is added lazily on first use.
	/// </summary>
	public void ChangeMonsterAnimator(BoneActionType type, GDirection direction = GDirection.LEFT){
		if(ShowMonster == null)
			return;
		
		string name = null;
        switch (type)
        {
            case BoneActionType.Stand:
                name = "standby";
                break;
            case BoneActionType.Hit:
                name = "attack";
                break;
            case BoneActionType.Roar:
                name = "roar";
                break;
            case BoneActionType.Death:
                name = "death";
                break;
            case BoneActionType.SkillA:
                name = "skillA";
                break;
            default:
                name = "standby";
                break;
        }

        var dragonBone = ShowMonster.GetComponent<DragonBones.UnityArmatureComponent>();
		dragonBone.armature.flipX = direction == GDirection.LEFT ? false : true;

		int loop = 0;
		if(Utils.IsLoop(name)) {
			loop = 0;
		}else {
			loop = 1;
		}
		
		var boneCollider = ShowMonster.GetComponent<BoxCollider2D>();
		if(boneCollider == null) {
			CreateBoxCollider();
		}
		
		dragonBone.animation.Play(name, loop);
		// On death, each child that has a MeshRenderer fades out in its own coroutine while the
		// death animation plays.
		if(type == BoneActionType.Death){
            foreach(Transform child in ShowMonster.transform)
            {
                if(child.GetComponent<MeshRenderer>() != null)
                {
                    StartCoroutine(StarMonsterDisapear(child));
                }
            }
		}else {
			dragonBone.animation.Play(name, loop);
		}
	}
	
	/// <summary>
	/// Alpha starts at 1 and drops by the unscaled frame time, so the fade lasts about one real
	/// second even when the game's time scale is paused or slowed. It ends early if the transform
	/// is destroyed.
	/// </summary>
	IEnumerator StarMonsterDisapear(Transform t) {
		float progress = 1f;
		while(true) {
			progress -= 1f * Time.unscaledDeltaTime;
			if(progress <= 0 || t == null) {
				break;
			}
			Color cc = t.GetComponent<MeshRenderer>().material.color;
			cc.a = progress;
			t.GetComponent<MeshRenderer>().material.color = cc;
			yield return 0;
		}
	}
	
	public DragonBones.UnityArmatureComponent GetMonsterBone()
	{
		return this.boneGo;
	}
	
	/// <summary>
	/// Endless idle loop: wait a random multiple of Utils.ROARTIME, roar, poll every frame until
	/// the roar animation stops, then return to standby.
	/// </summary>
	IEnumerator ProcessMonsterRoar() {
		while (true) {
			//等待几秒之后显示
            float time = Utils.ROARTIME * RandomEx.Instance.Next(0, 10);
            yield return new WaitForSeconds(time);
			//如果当前正在战斗并且前方正好是此怪物，则不做显示
			if(BusyMgr.Instance.CheckBusyState("fight") && FightMgr.Instance.fightPos == this.Pos) {
				continue;
			}
			ChangeMonsterAnimator (BoneActionType.Roar);
			while (true) {
				// Once the monster is dead, StopRoar stops this very coroutine.
				if (this.MonsterData.State == StoneState.DESTORY) {
					this.StopRoar();
					break;
				}
				bool isPlaying = this.boneGo.animation.isPlaying;
				if (isPlaying)
					yield return 0;
				else {
					ChangeMonsterAnimator (BoneActionType.Stand);
					break;
				}
			}
		}
	}

	private void StopRoar() {
		if (roarCoroutine != null) {
			this.StopCoroutine(roarCoroutine);
			roarCoroutine = null;
		}
    }

	/// <summary>
	/// The state-dependent work is wrapped in an action, so it can run now or after
	/// PlayIsolateAnimationAndRefresh finishes. The base refresh receives HasMask, not the
	/// isIsolate argument.
	/// </summary>
	public override void RefreshStone(bool isIsolate = false)
	{
        System.Action action = () =>
        {
            base.RefreshStone(HasMask);

            // OnAliveEvent fires on every refresh of a monster that is not dead. OnApperaEvent
            // fires on every refresh while it is COVERED, not only the first.
            if (MonsterData.State != StoneState.DESTORY && OnAliveEvent != null)
            {
                this.OnAliveEvent(this);
            }

            if (MonsterData.State == StoneState.COVERED)
            {
                if (this.OnApperaEvent != null)
                {
                    this.OnApperaEvent(this);
                }
                if (ShowMonster == null)
                {
                    // Order matters: LoadBloodGameObject looks inside the ShowMonster that
                    // CreateBoneAnimator has just created.
                    CreateBoneAnimator();
                    LoadBloodGameObject();        
                    ShowKeyAndBoxFlag();
                }
                // A masked monster is frozen and shrunk to 0.7. The stone switches to the
                // translucent sprite keyed by its current sprite name and is placed with
                // PosUtils.GetStonePos.
                if (HasMask)
                {
                    boneGo.animation.Stop();
                    boneGo.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                    SetSpriteImage(Utils.TranslucentResources[spriteRenderer.sprite.name]);
                    transform.position = PosUtils.GetStonePos(Pos, 1);
                }
                else
                {
                    ShowMonster.transform.localScale = Vector3.one;
                    SetSpriteImage(null);
                    // The stone's own collider shrinks to nothing, so clicks reach the armature's
                    // BoxCollider2D, whose listener forwards them to OnPointerClick.
                    _collider.size = Vector2.zero;
                    CombatMagic.PlayOnce(Utils.STONEBREAKMAGIC, transform.position);
                    ChangeMonsterAnimator(BoneActionType.Stand);
                    // Stopping first keeps a repeated COVERED refresh from starting a second roar
                    // loop.
                    StopRoar();
                    roarCoroutine = StartCoroutine(ProcessMonsterRoar());
                }
                isSign = false;
            }
            else if (MonsterData.State == StoneState.DESTORY)
            {
                fightData.life = 0;
                if (OnDeathEvent != null)
                {
                    OnDeathEvent(this);
                }
                if (ShowMonster != null)
                {
                    GameObject.Destroy(ShowMonster);
                    ShowMonster = null;
                    GameObject.Destroy(bloodGameObject);
                    bloodGameObject = null;
                }
                //查杀buff产生的其他效果
                foreach (Transform child in transform)
                {
                    // This also removes the key and chest marker images that ShowKeyAndBoxFlag
                    // parented here.
                    GameObject.Destroy(child.gameObject);
                }
                if (IsBoxState)
                {                  
                    if(BoxOb == null)
                    {
                        CreateBoxTreasure();
                    }
                }
                else
                {
                    SetSpriteImage(MonsterMgr.GetTumbStonePath(Grade));
                    transform.position = PosUtils.GetCenterPos(Pos, 4);
                }
            }
        };
        if (isIsolate == false)
        {
            action();
        }
        else
        {
            StartCoroutine(PlayIsolateAnimationAndRefresh(action));
        }
    }

    /// <summary>
    /// Loads the chest prefab for BoxType and parks it under SweeperMgr's items container at this
    /// cell's chest position.
    /// </summary>
    public void CreateBoxTreasure()
    {
        Object obj = Resources.Load(ItemsMgr.Instance.GetBoxBone(BoxType)) as GameObject;
        BoxOb = Instantiate(obj) as GameObject;
        BoxOb.name = "BoxTreasure";
        BoxOb.SetParent(SweeperMgr.Instance.itemsBox);
        BoxOb.transform.position = PosUtils.GetBoxTreasurePos(Pos);
    }
    /// <summary>
    /// Pulses the stone through the scales 1.1, 0.9, 1.1 and 1.0, which takes 0.15 + 0.3 + 0.3 +
    /// 0.15 = 0.9 seconds. It then runs the deferred refresh. isPlayIsolateAnimation is true for
    /// the whole run.
    /// </summary>
    IEnumerator PlayIsolateAnimationAndRefresh(System.Action function)
    {
        isPlayIsolateAnimation = true;
        yield return ItweenUtils.ScaleTo(gameObject, new Vector3(1.1f, 1.1f, 1.0f), iTween.EaseType.linear, 0.15f).Complete();
        yield return ItweenUtils.ScaleTo(gameObject, new Vector3(0.9f, 0.9f, 1.0f), iTween.EaseType.linear, 0.3f).Complete();
        yield return ItweenUtils.ScaleTo(gameObject, new Vector3(1.1f, 1.1f, 1.0f), iTween.EaseType.linear, 0.3f).Complete();
        yield return ItweenUtils.ScaleTo(gameObject, new Vector3(1.0f, 1.0f, 1.0f), iTween.EaseType.linear, 0.15f).Complete();
        function();
        isPlayIsolateAnimation = false;
    }
    /// <summary>
    /// A key marker wins over a chest marker. A hidden monster shows no chest marker. Both markers
    /// sit at the same local offset above the cell.
    /// </summary>
    void ShowKeyAndBoxFlag()
    {
        if (HasKey)
        {
            GameObject go = new GameObject();
            go.name = "KeyTipImage";
            go.SetParent(transform);
            go.transform.localPosition = new Vector3(0.25f, 0.9f, -1.0f);
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = SpriteAtlasMgr.Instance.GetSprite("yaoshi");
        }
        else
        {
            if (isHide)
            {
                return;
            }
            if (BoxType != BoxType.NONE)
            {
                GameObject go = new GameObject();
                go.name = "BoxTipImage";
                go.SetParent(transform);
                go.transform.localPosition = new Vector3(0.25f, 0.9f, -1.0f);
                SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
                sr.sprite = SpriteAtlasMgr.Instance.GetSprite(Utils.BOXPATH[BoxType]);
            }
        }
    }
    /// <summary>
    /// Expects Canvas, with BuffPanel and BloodGameObject (holding BackImage and HeadImage), inside
    /// the monster prefab. A BOSS shows its bar and life text at once and hides the head icon.
    /// Other grades keep the bar hidden and show a grade icon from Utils.GRADEHEAD.
    /// </summary>
    private void LoadBloodGameObject()
    {
        Transform trans = ShowMonster.transform.Find("Canvas");
        if (trans != null)
        {
            BuffPanel = trans.Find("BuffPanel");
            bloodGameObject = trans.Find("BloodGameObject").gameObject;
            LifeImageObject = bloodGameObject.transform.Find("BackImage").gameObject;
            GameObject headobject = bloodGameObject.transform.Find("HeadImage").gameObject;
            if (Grade == Grade.BOSS)
            {
                LifeText = bloodGameObject.transform.Find("LifeText").gameObject.GetComponent<Text>();
                RefreshBlood();
                headobject.SetActiveEx(false);
            }
            else
            {
                bloodGameObject.SetActive(false);
                string key = Utils.GRADEHEAD[Grade];
                headobject.GetComponent<Image>().sprite = SpriteAtlasMgr.Instance.GetSprite(key);
            }
        }
        else
        {
            LogMgr.Instance.Error("cant find canvas");
        }
    }
    /// <summary>
    /// Loads the armature prefab for the class, then places it under SweeperMgr's monster
    /// container. RARE and ELITE monsters get an extra sprite child at the armature's origin. Other
    /// grades get none.
    /// </summary>
    private void CreateBoneAnimator()
    {
        Object obj = Resources.Load(MonsterMgr.Instance.GetMonsterPath(MonsterData.ClassID)) as GameObject;
        ShowMonster = Instantiate(obj) as GameObject;
        ShowMonster.transform.position = PosUtils.GetMonsterPos(Pos);
        ShowMonster.SetParent(SweeperMgr.Instance.monstersBox);
        string path =null;
        if (Grade == Grade.RARE)
        {
            path = MonsterMgr.Instance.GetMonsterRarePath();
        }
        else if(Grade == Grade.ELITE)
        {
            path = MonsterMgr.Instance.GetMonsterElitePath();
        }
        if (path != null)
        {
            GameObject tem = new GameObject();
            tem.AddComponent<SpriteRenderer>().sprite = SpriteAtlasMgr.Instance.GetSprite(path);
            tem.SetParent(ShowMonster);
            tem.transform.localPosition = Vector3.zero;
        }
        boneGo = ShowMonster.GetComponent<DragonBones.UnityArmatureComponent>();
    }

    /// <summary>
    /// Reuses or adds the collider and the two trigger components on the armature. The collider is
    /// offset up by 0.5. A plain click feeds OnPointerClick, and a long press opens the monster tip
    /// dialog.
    /// </summary>
    private void CreateBoxCollider() {
		if(ShowMonster == null)
			return;
		
		BoxCollider2D box;
		if(!(box = this.ShowMonster.GetComponent<BoxCollider2D>())) {
			box = this.ShowMonster.AddComponent<BoxCollider2D>();
		}
		box.offset = new Vector2(0, 0.5f);
		
		EventTriggerListener eventTrigger;
        if (!(eventTrigger = ShowMonster.GetComponent<EventTriggerListener>()))
        {
            eventTrigger = ShowMonster.AddComponent<EventTriggerListener>();
        }
        LongPressEventTrigger longPressTrigger;
        if(!(longPressTrigger = ShowMonster.GetComponent<LongPressEventTrigger>()))
        {
            longPressTrigger = ShowMonster.AddComponent<LongPressEventTrigger>();
        }
		eventTrigger.onPointerClick.AddListener((PointerEventData v) => {
			this.OnPointerClick(v);
		});
        longPressTrigger.onLongPress.AddListener(OnMonsterLongPress);
	}
    void OnMonsterLongPress()
    {
        DlgMgr.Instance.OpenDlg("MonsterTipDlg", this);
    }

    /// <summary>
    /// Experience is always granted. Equipment drops only for a monster without a chest, because a
    /// chest pays out by itself.
    /// </summary>
    public void GenerateMonsterBonus() {
        //经验奖励
        GenerateExpBonus();
        if(BoxType != BoxType.NONE) {
            return;
        }
        GenerateBaseBonus();
    }

	/// <summary>
	/// Looks up experience for Level and Grade and grants it to the current player. A floating
	/// "Exp+" text then rises from the menu's head button, showing the formatted num field.
	/// </summary>
	void GenerateExpBonus() {
		Dbase dbase = Utils.GetMonsterExp (this.Level,this.Grade);
		BonusMgr.Instance.DoBonus(Player.Curr, dbase);
		string value = Utils.FormateNumber(dbase.QueryInt("num"));
		DropLifeBehaviour.Create(string.Format("Exp+{0}", value), MenuDlg.Instance.HeadButton.transform.position, 2f, DropTextType.EXP) ;
	}

    /// <summary>
    /// Tries the grade's equipment prize first. When there is none, a non-COMMON monster falls back
    /// to a random WHITE item, and a COMMON one gets nothing.
    /// </summary>
    void GenerateBaseBonus() {
		Dbase dbase  = Utils.GetEquipmentPrize(Grade);
		if(dbase == null) {
            if(Grade != Grade.COMMON)
            {
			    dbase = Utils.GetRandomEquip(EquipQuality.WHITE);
            }         
		}
		if(dbase != null){
			BonusMgr.Instance.DoBonus(Player.Curr, dbase);
            int quality = dbase.QueryDbase("extre").QueryInt("quality");
			SweeperMgr.Instance.DoBonusPropAnimation(this, dbase.QueryString("classId"), quality);
		}
	}

    /// <summary>
    /// Works only while the chest is showing. It removes the chest and clears the flag before the
    /// refresh, so the DESTORY refresh draws the tombstone. Only COMMON and SENIOR chests then
    /// grant equipment.
    /// </summary>
    public void GenerateBoxEquipBonus()
    {
        if (IsBoxState == false)
        {
            return;
        }
        if (BoxOb != null)
        {
            GameObject.Destroy(BoxOb);
            BoxOb = null;
        }
        IsBoxState = false;
        RefreshStone();
		if (BoxType != BoxType.COMMON && BoxType != BoxType.SENIOR)
		{
			return;
		}       
        EquipQuality equip = EquipQuality.WHITE;
        int key = 0;
        // Quality is the chosen weight index plus an offset. For example, index 0 gives quality 1
        // from a COMMON chest and quality 2 from a SENIOR one.
        if (BoxType == BoxType.COMMON)
        {
            key = RandomEx.Instance.Select(Utils.COMMONBOXWEIGHT, -1);
            equip = (EquipQuality)(key + 1);
        }
        else
        {
            key = RandomEx.Instance.Select(Utils.COMMONBOXWEIGHT, -1);
            equip = (EquipQuality)(key + 2);
        }
        Dbase dbase = Utils.GetRandomEquip(equip);
        BonusMgr.Instance.DoBonus(Player.Curr, dbase);
        SweeperMgr.Instance.DoBonusPropAnimation(this, dbase.QueryString("classId"), (int)equip);
    }
    /// <summary>
    /// Grants the fixed bonus record with classId "10012" and plays the prop animation at quality
    /// 0.
    /// </summary>
    public void GenerateExtreBonus()
    {
        string classId = "10012";
        Dbase dbase  = Utils.GetBonusByKey(classId, 1);
        BonusMgr.Instance.DoBonus(Player.Curr, dbase);
        SweeperMgr.Instance.DoBonusPropAnimation(this, classId, 0);
    }
	/// <summary>
	/// Grants the monster key reward and plays the prop animation for item "10006" at quality 0.
	/// </summary>
	public void GenerateKeyBonus(){
		Dbase dbase = Utils.GetMonsterKey ();
		BonusMgr.Instance.DoBonus (Player.Curr, dbase);
		SweeperMgr.Instance.DoBonusPropAnimation(this, "10006", 0);
	}
}
