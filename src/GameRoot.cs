/*
 * Boots the game from the loading object. CoStart waits for storage permission; sets up input,
 * frame rate, crash reporting, JSON and logging; creates the timer; initialises the manager
 * singletons in a fixed order; preloads resources; opens MainDlg; and removes the loading object.
 * Each CoSetProgress call shows a percentage and waits one frame, so every step is shown before
 * the next one runs. After that, Update drives TimerMgr and DataSaveMgr every frame, and other
 * code reaches the cameras and canvases through the static Instance.
 */
using Mars.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//挂载在Loading游戏对象下面的脚本
public class StringDictionary : Dictionary<string, object>
{

}

public class GameRoot : MonoBehaviour
{
    /// <summary>
    /// Assigned at the start of CoStart, which runs within Start up to its first yield, so Instance
    /// is set before the permission wait.
    /// </summary>
    public static GameRoot Instance;

    public Camera SceneCamera;
    /// <summary>
    /// The UI cameras are read from each canvas's worldCamera, so they always match the canvas
    /// setup.
    /// </summary>
    public Camera UIButtomCamera { get { return UIButtomCanvas.worldCamera; } }
    public Camera UICamera { get { return UICanvas.worldCamera; } }
    public Camera UITopCamera { get { return UITopCanvas.worldCamera; } }

    //canvas画布
    public Canvas UIButtomCanvas;
    public Canvas UICanvas;
    public Canvas UITopCanvas;
    public Canvas UILowestCanvas;

    [SerializeField]
    private Text ProgText;
    [SerializeField]
    private Transform Loading;

    /// <summary>
    /// True only while the active scene is named GameScene.
    /// </summary>
    public bool IsGameRunning
    {
        get
        {
            return SceneManager.GetActiveScene().name == "GameScene";
        }
    }

    // Use this for initialization
    void Start()
    {
        StartCoroutine(CoStart());
    }

    IEnumerator CoStart()
    {
        Instance = this;
        //等待权限
        while (!Persistence.OwnerPermission())
        {
            if (ProgText != null)
            {
                ProgText.text = string.Format("存档测试失败（请确认存储权限并检查存储空间）！");
            }
            // Polls once a frame and shows the storage warning until Persistence grants
            // permission; there is no timeout.
            yield return 0;
        }

        //关闭多点输入
        Input.multiTouchEnabled = false;

        //启用Bugly
        EnableBugly();

        // Makes JsonFx deserialize untyped objects as Dbase.
        JsonFx.Json.JsonReader.RegisterDefaultObjectType<Dbase>();

        Application.targetFrameRate = 30;

        // Keeps the screen awake for the whole session.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        LogMgr.Instance.GSetting.BindDevice(LogDeviceLocation.CONSOLE, new UnityLoggerDevice(false));
        LogMgr.Instance.GSetting.Level = LogLevel.DEBUG;

        LogMgr.Instance.Info("\x001b[31mEnter Game Scene\x001b[2;37;0m");

        // Links clicked in any GalsavikRichText are handed to RichTextUtil.ParseUrlText.
        GalsavikRichText.onLinkClick = RichTextUtil.ParseUrlText;
        
        //初始化通用定时器的时间
        TimerMgr.Instance = new TimerMgr(() => (long)(Time.realtimeSinceStartup * 1000f));
        //进度 5
        yield return StartCoroutine(CoSetProgress(5));

        //初始化配置管理器
        ConfigMgr.Instance.Init();
        // The config manager runs before the sprite atlas manager, and both run before the data
        // and gameplay managers below.
        SpriteAtlasMgr.Instance.Init();

        yield return StartCoroutine(CoSetProgress(10));
        //初始化骨骼动画图集管理器
        BonesDataAtlasMgr.Instance.Init();

        yield return StartCoroutine(CoSetProgress(15));

        //初始数据存储的管理器
        DataSaveMgr.Instance.Init();


        //初始化所有的对话框管理器
        DlgMgr.Instance.Init();
        //初始化装备管理器
        EquipmentMgr.Instance.Init();
        //初始化怪物管理器
        MonsterMgr.Instance.Init();
        //初始化boss管理器
        BossMgr.Instance.Init();
        //初始化大厅管理器
        ChapterBonusMgr.Instance.Init();
        //初始化技能管理器
        SkillMgr.Instance.Init();
        //初始化章节管理器
        ChapterMgr.Instance.Init();
        //初始化玩家管理器
        PlayerMgr.Instance.Init();
        //初始化道具管理器
        ItemsMgr.Instance.Init();
        //初始化buff管理器
        BuffsMgr.Instance.Init();

        //预加载资源
        yield return StartCoroutine(CoSetProgress(30));
        // The second argument is the span added to the start: after entry k of the 34 the bar
        // shows 30 + (int)(k/34·60). That is 31 after the first entry and 90 after the last,
        // before the next step sets 95.
        yield return StartCoroutine(CoPreloadingResources(30, 60)); //进度30-60之间

        //显示主界面
        DlgMgr.Instance.OpenDlg("MainDlg");

        yield return StartCoroutine(CoSetProgress(95));

        // The loading screen is removed only after MainDlg has been opened, so it never shows an
        // empty frame.
        Destroy(Loading.gameObject);

        // Forces a collection once the loading object and the preload work are released, before
        // reporting 100%.
        System.GC.Collect();
        yield return StartCoroutine(CoSetProgress(100));
    }

    /// <summary>
    /// Relies on TimerMgr.Instance, which CoStart assigns before its first progress step.
    /// </summary>
    private void Update()
    {
        //通知所有的定时器更新逻辑
        TimerMgr.Instance.Schedule();

        //通知数据存储管理器更新逻辑
        DataSaveMgr.Instance.Update();
    }

    //=====plugin=====

    private void EnableBugly()
    {
        BuglyAgent.ConfigDebugMode(false);
        BuglyAgent.InitWithAppId("YOUR_BUGLY_APP_ID");
        // Bugly is configured in order: debug mode off, then initialisation, then its exception
        // handler.
        BuglyAgent.EnableExceptionHandler();
    }

    private IEnumerator CoPreloadingResources(int startProg, int total)
    {
        string[] list = {
        //地图块
        "maps/blocks/aroundtip",
        "maps/blocks/common",
        "maps/blocks/exit",
        "maps/blocks/item",
        "maps/blocks/monster",
        "maps/blocks/shop",
        "maps/blocks/wall",
        //界面对话框
        "dlgs/MainDlg",
        "dlgs/MenuDlg",
        "dlgs/BackPackDlg",
        "dlgs/ShopDlg",
        "dlgs/AlertDlg",
        "dlgs/ChapterBonusDlg",
        "dlgs/ChapterDlg",
        "dlgs/EquipTipsDlg",
        "dlgs/MonsterTipDlg",
        "dlgs/PropTipsDlg",
        "dlgs/SkillTipsDlg",
        "prefabs/Monster",
        "prefabs/Item",
        "prefabs/CombatMap",

        //战斗特效
        "animators/Magic/Combat/StoneParticle",
        //清除道具骨骼
        "animators/Items/BloodBone",
        "animators/Items/CoinBone",
        "animators/Items/commonbox",
        "animators/Items/DiarBone",
        "animators/Items/ExpBone",
        "animators/Items/ManaBone",
        "animators/Items/seniorbox",
        "animators/Items/ShovelBone",
        "animators/Items/ThechestBone",
        "animators/Items/ThegunBone",
        "animators/Items/ThekeyBone",
        "animators/Items/ThemirrorBone"
        };
        //1.资源全部都要提前预加载一次
        int index = 0;
        // Each resource is loaded and followed by a progress update, and each update waits a
        // frame, so one resource loads per frame.
        foreach (var res in list)
        {
            Resources.Load(res);
            yield return StartCoroutine(CoSetProgress(startProg + (int)(1.0f * ++index / list.Length * total)));
        }
        // MenuDlg also goes through DlgMgr's own loader after the plain Resources pass.
        DlgMgr.Instance.LoadDlgResource("MenuDlg");
    }

    //更新进度
    private IEnumerator CoSetProgress(int prog)
    {
        //1.显示进度
        if (ProgText != null)
        {
            // Null-guarded so the loop still runs if the text reference is missing.
            ProgText.text = string.Format("{0}%", prog);
        }
        //2.等待下一帧
        yield return null;
    }
}
