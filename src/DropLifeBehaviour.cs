/*
 * Shows a floating text popup for damage, money, experience or common messages. Create lifts
 * combat positions, instantiates the DropLifeRichText prefab and calls Init, which puts the object
 * on the UI canvas, picks colour markup and a sideways drift, then starts PopUpDropLife to move it
 * each frame and destroy it. Damage numbers drift left or right and take an upward start speed
 * from one of ten parabola slots: keys 1–5 for leftward drift and 6–10 for rightward. BusyDict is
 * static state shared by all popups; Init marks a slot busy and the coroutine frees it at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DropLifeBehaviour : MonoBehaviour
{
    private GalsavikRichText text;
    private float speed;
    private Vector3 from;
    private Vector3 to;

    #region 抛物线
    /// <summary>
    /// The sign sets which way the vertical drift grows: damage numbers (-5) bend downward, other
    /// text (+5) keeps rising.
    /// </summary>
    private const float NUMBERGRIVITY = -5f;
    public const float STRINGGRIVITY = 5f;
    /// <summary>
    /// Init sets this to one of the two constants; the coroutine multiplies it by the elapsed time.
    /// </summary>
    public float grivity;
    /// <summary>
    /// Constant per-second drift. For damage, x is ±1 and y comes from the chosen parabola slot;
    /// for other types it is zero.
    /// </summary>
    private Vector3 vectorSpeed;
    /// <summary>
    /// Only y is written, as grivity times dTime, so vertical speed changes linearly with time and
    /// the path bends into a parabola.
    /// </summary>
    private Vector3 Gravity;
    private float dTime; //下落时间
    private bool isNumberic; //数字
    /// <summary>
    /// Upward start speed for each slot key; Init copies the chosen value into vectorSpeed.y.
    /// </summary>
    private static Dictionary<int, float> Parabolas = new Dictionary<int, float>
    {
        {1, 1.5f},
        {2, 1.8f},
        {3, 2.1f},
        {4, 2.4f},
        {5, 2.7f},
        {6, 1.5f},
        {7, 1.8f},
        {8, 1.1f},
        {9, 2.4f},
        {10, 2.7f},
    };
    /// <summary>
    /// Static occupancy flags for the slot keys above, shared by every live popup; key 0 is absent
    /// on purpose as the "no slot" value.
    /// </summary>
    private static Dictionary<int, bool> BusyDict = new Dictionary<int, bool>
    {
        {1, false},
        {2, false},
        {3, false},
        {4, false},
        {5, false},
        {6, false},
        {7, false},
        {8, false},
        {9, false},
        {10, false},
    };
    #endregion

    public void Init(string amount, Vector3 worldPosition, float speed, bool isPlayer, bool isPhase, DropTextType dropType)
    {
        // Reparenting with worldPositionStays false puts the popup in canvas space, so the screen
        // point below can be turned into a canvas-local position.
        transform.SetParent(GameRoot.Instance.UICanvas.transform, false);
        Vector3 screenPosition = Vector3.zero;
        // Combat text uses the scene camera and money uses the bottom UI camera. EXP sets neither,
        // so it starts from screen point zero and only gets the half-size shift below.
        if (dropType == DropTextType.COMMON || dropType == DropTextType.DAMAGE)
        {
            screenPosition = GameRoot.Instance.SceneCamera.WorldToScreenPoint(worldPosition);
        }
        else if (dropType == DropTextType.MONEY)
        {
            screenPosition = GameRoot.Instance.UIButtomCamera.WorldToScreenPoint(worldPosition);
        }
        Vector2 uiPosition;
        var rt = transform as RectTransform;

        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screenPosition, GameRoot.Instance.UICamera, out uiPosition);
        if (dropType == DropTextType.EXP)
        {
            uiPosition += new Vector2(rt.sizeDelta.x / 2, rt.sizeDelta.y / 2);
        }
        if(dropType == DropTextType.MONEY)
        {
            uiPosition -= new Vector2(0, rt.sizeDelta.y);
        }
        transform.localPosition = uiPosition;
        text = gameObject.GetComponent<GalsavikRichText>();
        this.speed = speed;
        from = transform.localPosition;
        var dropDir = GetDropDirection();
        int offect = 100;
        //左边 玩家左，怪物右
        bool IsLeft = (!isPlayer && dropDir == GDirection.LEFT) || (isPlayer && dropDir == GDirection.RIGHT);
        //右边 玩家右，怪物左
        bool IsRight = (!isPlayer && dropDir == GDirection.RIGHT) || (isPlayer && dropDir == GDirection.LEFT);
        GDirection border;
        // GetDropDirection returns only LEFT or RIGHT, so exactly one of IsLeft and IsRight is
        // true. Example: a monster (isPlayer false) with the man right of the fight cell gives
        // LEFT, so IsLeft is true and the text drifts with x = -1 and offect -100.
        float g_speedX = 1f;
        // Near a map edge the drift points inward whoever is speaking: a LEFT border gives x = +1.
        // IsBorder is only reached when a fight position exists, because && short-circuits.
        if (FightPosExist() && IsBorder(out border))
        {
            if (border == GDirection.RIGHT)
            {
                vectorSpeed = new Vector3(-g_speedX, 0);
                offect = -100;
            }
            else if (border == GDirection.LEFT)
            {
                vectorSpeed = new Vector3(g_speedX, 0);
                offect = 100;
            }
        }
        else if (IsLeft)
        {
            vectorSpeed = new Vector3(-g_speedX, 0);
            offect = -100;
        }
        else if (IsRight)
        {
            vectorSpeed = new Vector3(g_speedX, 0);
            offect = 100;
        }
        string prefixText = string.Empty;
        string suffixText = string.Empty;
        if (dropType == DropTextType.DAMAGE)
        {
            //FF0000ff
            //FFD700ff 背景
            //FF00FFff9400D3ff 狂暴
            isNumberic = true;
            grivity = NUMBERGRIVITY;
            // Phase (rage) damage gets different colour markup from normal damage; both are bold.
            if (isPhase)
            {
                prefixText = "<color=FF00FFff9400D3ff><b>";
            }
            else
            {
                prefixText = "<color=FF0000ffFFD700ff><b>";

            }
            suffixText = "</b></color>";
        }
        else
        {
            isNumberic = false;
            // Clearing the drift keeps non-damage text from taking a parabola slot, so key stays 0
            // and it rises straight up under positive gravity.
            vectorSpeed = Vector3.zero;
            grivity = STRINGGRIVITY;
            if (dropType == DropTextType.COMMON || dropType == DropTextType.EXP)
            {
                text.fontSize = 30;
                text.outLineColor = new Color32(255, 255, 255, 255);
                prefixText = "<color=8B0303FF><b>";
                suffixText = "</b></color>";
            }else if(dropType == DropTextType.MONEY)
            {
                prefixText = "<icon=qian><color=FF9012FF><b>";
                suffixText = "</b></color>";
            }
        }
        // Key 0 is in neither dictionary, so the busy and free calls do nothing for it.
        int key = 0;
        if (vectorSpeed != Vector3.zero)
        {
            key = GetFreeParabola(vectorSpeed);
            // The slot's table value becomes the upward start speed, so numbers shown at the same
            // time take different arc heights; with no free slot (key 0) the text starts level.
            Parabolas.TryGetValue(key, out vectorSpeed.y);
            SetParabolaBusy(key);
        }
        to = transform.localPosition + new Vector3(offect, 100, 0);
        text.text =  prefixText + amount + suffixText;
        // The slot key is passed along so the coroutine can release the same slot when it
        // finishes.
        StartCoroutine(PopUpDropLife(key));
    }

    /// <summary>
    /// t is the progress; with the default speed of 2 it reaches 1 after about half a second.
    /// Unscaled delta time keeps popups moving while Time.timeScale is zero.
    /// </summary>
    IEnumerator PopUpDropLife(int key)
    {
        float t = 0f;
        if (isNumberic)
        {
            t = 0f;
            // During the first 30% the scale grows as 3.3·t, reaching about 0.99 at t = 0.3, and
            // is then set to exactly 1.
            while (t < 0.3f)
            {
                t += speed * Time.unscaledDeltaTime;
                // dTime keeps adding across both loops, so the vertical speed carries on from the
                // pop-in phase without a jump.
                Gravity.y = grivity * (dTime += Time.unscaledDeltaTime);
                transform.Translate(vectorSpeed * Time.unscaledDeltaTime);
                transform.Translate(Gravity * Time.unscaledDeltaTime);
                transform.localScale = new Vector3(3.3f * t, 3.3f * t);
                yield return null;
            }
            transform.localScale = new Vector3(1f, 1f);
            while (t < 1f)
            {
                t += speed * Time.unscaledDeltaTime;
                Gravity.y = grivity * (dTime += Time.unscaledDeltaTime);
                transform.Translate(vectorSpeed * Time.unscaledDeltaTime);
                transform.Translate(Gravity * Time.unscaledDeltaTime);
                yield return null;
            }
            // The slot is freed before the object is destroyed so the next damage number can reuse
            // that arc height.
            SetParabolaFress(key);
            Destroy(gameObject);
        }
        else
        {
            t = 0f;
            while (t < 1f)
            {
                t += speed * Time.unscaledDeltaTime;
                Gravity.y = grivity * (dTime += Time.unscaledDeltaTime);
                transform.Translate(vectorSpeed * Time.unscaledDeltaTime);
                transform.Translate(Gravity * Time.unscaledDeltaTime);

                yield return null;
            }
            SetParabolaFress(key);
            Destroy(gameObject);
        }
    }

    public GDirection GetDropDirection()
    {
        MPos fightPos = FightMgr.Instance.fightPos;
        // Text drifts away from the man's side: if the man's column is right of the fight cell the
        // result is LEFT, otherwise RIGHT, including when they are equal.
        return SweeperMgr.Instance.ManPosition.x > fightPos.x ? GDirection.LEFT : GDirection.RIGHT;
    }

    /// <summary>
    /// amount   数值
    /// worldPosition   飘字的世界坐标的初始位置
    /// speed  播放速度
    /// isPlayer   出字的是否为玩家
    /// isPhase 是否为狂暴
    /// </summary>
    public static void Create(string amount, Vector3 worldPosition, float speed = 2f, DropTextType dropType = DropTextType.COMMON, bool isPlayer = true, bool isPhase = false)
    {
        if (dropType == DropTextType.COMMON || dropType == DropTextType.DAMAGE)
        {
            // Combat text starts 0.5 world units above the given point; the prefab is loaded from
            // Resources on every call.
            worldPosition += new Vector3(0f, 0.5f);
        }
        
        var prefab = Resources.Load("animators/CombatEffects/DropLifeRichText") as GameObject;
        var dropLifeObject = Instantiate(prefab);
        var dropLife = dropLifeObject.GetComponent<DropLifeBehaviour>();
        dropLife.Init(amount, worldPosition, speed, isPlayer, isPhase, dropType);
        return;
    }

    /// <summary>
    ///     是否超出边界(边界判定失效)
    /// </summary>
    /// <returns></returns>
    private static bool IsBorder(out GDirection borderDir)
    {
        // Columns 1 and Width-2 count as edges, and the left edge is checked first. If either the
        // fight cell or the man is on one, the matching side is returned with true; otherwise UP
        // is returned with false, and Init ignores it.
        MPos fightPos = FightMgr.Instance.fightPos;
        MPos manPosition = SweeperMgr.Instance.ManPosition;
        int width = SweeperMgr.Instance.MapBehaviour.Width; //地图宽度
        if (fightPos.x == 1 || manPosition.x == 1)
        {
            borderDir = GDirection.LEFT;
            return true;
        } else if (fightPos.x == width - 2 || manPosition.x == width - 2)
        {
            borderDir = GDirection.RIGHT;
            return true;
        }
        borderDir = GDirection.UP;
        return false;
    }

    private static bool FightPosExist()
    {
        // A fight position of (0, 0) means no fight is active, so the edge rule is skipped.
        return !FightMgr.Instance.fightPos.Equals(new MPos(0, 0));
    }

    private static void SetParabolaBusy(int key)
    {
        // Unknown keys, including 0, are ignored, so a popup without a slot can call this and
        // SetParabolaFress safely.
        if (BusyDict.ContainsKey(key))
        {
            BusyDict[key] = true;
        }
    }

    private static void SetParabolaFress(int key)
    {
        if (BusyDict.ContainsKey(key))
        {
            BusyDict[key] = false;
        }
    }

    private static int GetFreeParabola(Vector3 vector)
    {
        // Returns the first non-busy key met while enumerating, limited to keys 1–5 for leftward
        // drift and 6–10 for rightward drift; x of zero matches neither range. Example: with 1 and
        // 2 busy and x = -1, it returns 3. It returns 0 when the range is full.
        foreach (var item in Parabolas)
        {
            if(item.Key < 6 && vector.x < 0)
            {
                if(BusyDict[item.Key] == false)
                {
                    return item.Key;
                }
            }else if(item.Key > 5 &&  vector.x > 0)
            {
                if (BusyDict[item.Key] == false)
                {
                    return item.Key;
                }
            }
        }
        return 0;
    }
}
