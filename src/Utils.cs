/*
 * Holds the game's shared static data and helpers: combat effect ids, animation and resource
 * names, colors and rich-text templates, item class ids, tuning numbers and drop tables. It also
 * has a stack-based infix expression evaluator, reward builders, number formatting, tolerant float
 * comparison, and direction and nearest-point geometry. Formulas in COMBATCALC carry an LV
 * placeholder; FormulaReplace swaps in a level and strips spaces, giving text that Evaluator.Eval
 * turns into reverse Polish notation and then reduces on a stack. The reward builders return Dbase
 * records keyed by type and num, plus classId for items, and read the current chapter and level
 * from SweeperMgr. Direction arrays are built on first read and then shared, and all state lives
 * in static fields.
 */
using UnityEngine; 
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using Mars.Core;
using DG.Tweening;

/// <summary>
/// Combat effect ids are kept as strings, and each one is meant to be matched against another id string.
/// </summary>
public static class Utils {
    #region 战斗专用
    /// <summary>
    /// The combat effect ids run consecutively from "30001" to "30033" in declaration order. They
    /// are plain static fields, not constants, so any code can reassign them and they cannot serve
    /// as switch case labels.
    /// </summary>
    public static string FANZHEN = "30001";//反震  
    public static string BEITONG = "30002";//被痛感应 martial002
    public static string YEMANSHENGZHANG = "30003";//野蛮生长 martial003
    public static string TUNSHI = "30004";//吞噬   martial004
    public static string JIANYINGSHUPI = "30005";//剑影蜀啄 martial005
    public static string ZIRANHUDUN = "30006";//自燃护盾 martial006
    public static string NENGLIANGQIEQU = "30007";//能量怯取 martial007
    public static string JINDUWUQI = "30008";//剧毒物质 martial008
    public static string SHENSHENGQIDAO = "30009";//神圣祈祷 martial009
    public static string GEDANG = "30010";//格档 martial010
    public static string LIERENBIAOJI = "30011";//猎人标记 martial011
    public static string GEBULINZHANHOU = "30012";//戈布林战吼 martial012
    public static string LIANJI = "30013";//连击    martial013
    public static string KUANGBAO = "30014";//狂暴 martial014
    public static string ZHONGDU = "30015";//中毒 martial015
    public static string ZHANHOU = "30016";//战吼 martial016
    public static string BIAOJI = "30017";//扳机 martial017
    public static string YISHANG = "30018";//易伤    martial018
    public static string TIANSHENXIAFAN = "30019";//天神下凡 martial019
    public static string JINGJIZHIHUAN = "30020";//精技之环 martial020
    public static string YUHEZHILI = "30021";//愉悦之力 martial021
    public static string YUHE = "30022";//愉悦    martial022
    public static string FUHUAZHILI = "30023";//腐化之力 martial023
    public static string FUHUA = "30024";//腐化    martial024
    public static string NVHOU = "30025";//女王    martial025
    public static string SHIXUE = "30026";//嗜血    martial026
    public static string YINGHUAPIFU = "30027";//硬化皮肤 martial0ss3
    public static string ZHANYI = "30028";//战意    martial028
    public static string MANGSHOUZHILI = "30029";//莽兽之力 martial029
    public static string MANGSHOU = "30030";//莽兽    martial030
    public static string TAISHANYADING = "30031";//泰山压顶 martial0ss1
    public static string XUANYUN = "30032"; //眩晕   martial032
    public static string SHANGBI = "30033"; //闪避    martial033
    #endregion
    
    /// <summary>
    /// Resource and object names looked up by string, so the text must match the asset name
    /// exactly.
    /// </summary>
    public const string COMMONBACKIMAGE = "touming";            //默认箱子背景
    public const int COMMONQUALITY = 0;                         //普遍品质
    public const string STONEBREAKMAGIC = "StoneParticle";     //石头被打破时动画
    public const string ARMANAME = "Armature";
     /// <summary>
    /// 公共动作
    /// </summary>
    /// <value></value>
    #region Animation

    public const string STANDBY = "standby";
    /// <summary>
    /// IsLoop treats WALK and STANDBY as the only looping animations; every other animation name
    /// here plays as non-looping.
    /// </summary>
    public const string WALK = "walk";
    public const string ROAR = "roar";
    public const string DEATH = "death";

    /// <summary>
    /// 普通攻击
    /// </summary>
    /// <value></value>
    public const string ATTACK = "attack";
    /// <summary>
    /// 近身攻击
    /// </summary>
    /// <value></value>
    public const string ATTACKA = "attackA";
    /// <summary>
    /// 远程攻击
    /// </summary>
    /// <value></value>
    public const string ATTACKB = "attackB";


    /// <summary>
    /// Skill animation names sit beside the attack variants and are matched by exact string like
    /// the other animation constants.
    /// </summary>
    public const string SKILLA = "skillA";
    public const string SKILLB = "skillB";
    public const string SKILLC = "skillC";
    public const string SKILLD = "skillD";
    #endregion

    /// <summary>
    /// Rich-text templates with a {0} slot for string.Format, which wraps the inserted text in a
    /// color tag. QUIALITYSTRING picks four of them by quality index.
    /// </summary>
    public const string WHITESTRING = "<color=FFFFFFFF>{0}</color>";
    public const string BLUESTRING = "<color=60AEC8FF>{0}</color>";
    public const string BLUESTRING2 = "<color=0D404BFF>{0}</color>";
    public const string REDSTRING = "<color=8B0303FF>{0}</color>";
    public const string BROWNSTRING = "<color=291807FF>{0}</color>";
    public const string GREENSTRING =  "<color=10420AFF>{0}</color>";
    public const string VIOLETSTRING = "<color=8A4CA6FF>{0}</color>";
    public const string ORANGESTRING = "<color=FF9012FF>{0}</color>";

    /// <summary>
    /// 开箱提示中打开箱子标签
    /// </summary>
    /// <value></value>
    public const string SIGNTIPPATH = "SignTip";

    /// <summary>
    /// 锁住
    /// </summary>
    /// <value></value>
    public const string LOCKIMAGE = "suoa";
    /// <summary>
    /// 解锁
    /// </summary>
    /// <value></value>
    public const string UNLOCKIMAGE = "suob";
        /// <summary>
    /// 穿戴
    /// </summary>
    /// <value></value>
    public const string TAKEUP = "穿戴";
    /// <summary>
    /// 卸下
    /// </summary>
    /// <value></value>
    public const string TACKOFF = "卸下";

    /// <summary>
    /// BOXPATH maps each BoxType to one of these two resource names.
    /// </summary>
    public const string COMMONBOXPATH = "commonbox";
    public const string SENIORBOXPATH = "seniorbox";

    /// <summary>
    /// Text shown for an empty value.
    /// </summary>
    public const string NONESTRING = "无";

    /// <summary>
    /// The reference screen is taller than it is wide (1280 by 720), so layout is based on a
    /// portrait screen.
    /// </summary>
    public const float RefSceenHeight = 1280;   //参考屏幕高度
    public const float RefSceenWidth = 720;     //参考屏幕宽度
#region 颜色 
    /// <summary>
    /// Each channel is written as a 0–255 byte value divided by 255f, which gives Unity's 0–1 float
    /// range; for example 139/255f is about 0.545.
    /// </summary>
    public static Color White = new Color(255 / 255f, 255 / 255f, 255 / 255f, 255 / 255f);
    public static string WhiteDesc = "FFFFFFFF";

    public static Color Black = new Color(0/255f,0/255f,0/255f,255/255f);
    public static string BlackDesc = "000000FF";

    public static Color Red = new Color(139/255f,3/255f,3/255f,255/255f);

    public static Color Green = new Color(16/255f,66/255f,10/255f,255/255f);
    public static string GreenDesc = "0F420AFF";

    public static Color Blue = new Color(96/255f,174/255f,200/255f,255/255f);
    
    public static Color Violet = new Color(138/255f,76/255f,134/255f,255/255f);

    public static Color Orange = new Color(255/255f,144/255f,18/255f,255/255f);

    public static Color Brown = new Color(41/255f,24/255f,7/255f,255/255f);
    public static string BrownDesc = "291807FF";
    #endregion

    /// <summary>
    /// Cached direction arrays, left null until AllDirection or AllDirectionEx first builds them.
    /// </summary>
    private static GDirection[] allDirection = null;
    private static GDirection[] allDirectionEx = null;

    /// <summary>
    /// Item class ids kept as strings. GetItemClassID maps ItemType values onto most of them, but
    /// SAVE, DODGE and SHAWDIRECT have no ItemType case there.
    /// </summary>
    public const string MAP_CLASS_ID = "10001";
    public const string BOMB_CLASS_ID = "10002";
    public const string PACKAKE_CLASS_ID = "10003";
    public const string TREASURE_CLASS_ID = "10005";
    public const string KEY_CLASS_ID = "10006";
    public const string COIN_CLASS_ID = "10007";
    public const string BLOOD_CLASS_ID = "10008";
    public const string MANA_CLASS_ID = "10009";
    public const string EXP_CLASS_ID = "10010";
    public const string SAVE_CLASS_ID = "10011";
    public const string DODGE_CLASS_ID = "10012";   //闪避
    public const string SHAWDIRECT_CLASS_ID = "10028";  //直达道具

    /// <summary>
    /// Each path score is 30 times the one before it: 3 × 30 = 90, 90 × 30 = 2700 and 2700 × 30 =
    /// 81000, with 0 for unreached cells.
    /// </summary>
    public const int UNREACHED_FIND_PATH_SCORE = 0;
    public const int COVER_FIND_PATH_SCORE = 3;
    public const int UNCOVER_FIND_PATH_SCORE = 90;
    public const int DOOR_FIND_PATH_SCORE = 2700;
    public const int OBSTACLE_FIND_PATH_SCORE = 81000;

    /// <summary>
    /// Mutable tuning values; because they are static and not readonly, a change made anywhere at
    /// runtime affects every later reader.
    /// </summary>
    public static int CureLife = 100;
    public static int MAX_COMBAT_ROUND = 50;
    public static int MONSTERDROPCOINRATE = 10;
    public static int MONSTERDROPCOINOCOUNT = 10;
    public static int PREFECTCOVERCOINBASE = 100;
    public static float PLAYERMOVESPEED = 5.5555553f;
    public static int NEXTSHOP = 5;
    public static int NEXTSAVE = 5;
    public static int ROARTIME = 5;
    public static bool OPENSECKILL = false;
    /// <summary>
    /// BOSSCHAPTERLEVEL is also the chapter stride in the drop helpers, where the overall level is
    /// (ChapterID - 1) * 21 + Level.
    /// </summary>
    public static int BOSSCHAPTERLEVEL = 21;
    public static float STRENGTHLEVELADD = 0.4f;//强度递进
    #region 平面图
    /// <summary>
    /// Static initializers run in textual order, so the Color fields above are already set when
    /// this dictionary is filled. Color is a struct, so the dictionary holds copies, and
    /// reassigning White later does not change entry 0.
    /// </summary>
    public static Dictionary<int, Color> QUIALITYCOLOR = new Dictionary<int, Color>(){
        {0,White},
        {1,Blue},
        {2,Violet},
        {3,Orange}
    };

    /// <summary>
    /// Uses the same 0–3 keys as QUIALITYCOLOR, so one quality index selects both a Color and a
    /// matching rich-text template.
    /// </summary>
    public static Dictionary<int, string> QUIALITYSTRING = new Dictionary<int, string>(){
       { 0, WHITESTRING},
        {1, BLUESTRING},
        {2, VIOLETSTRING},
        {3, ORANGESTRING}
    };
    /// <summary>
    /// BOSS and MAX reuse the common head image; only RARE and ELITE have their own.
    /// </summary>
    public static Dictionary<Grade, string> GRADEHEAD = new Dictionary<Grade, string>(){
        {Grade.COMMON,"commonhead"},
        {Grade.RARE,"rarehead"},
        {Grade.ELITE,"elitehead"},
        {Grade.BOSS,"commonhead"},
        {Grade.MAX, "commonhead"}
    };
    public static int LAYTERCOUNT = 2;      //图层数量
    /// <summary>
    /// Keys run from 1 to 11, and each holds three integers; keys 6, 7 and 8 have identical
    /// entries.
    /// </summary>
    public static Dictionary<int, int[]> LAYERMONSTER = new Dictionary<int, int[]>(){
        {1,new int[]{6,1,0}},
        {2,new int[]{6,1,1}},
        {3,new int[]{6,2,1}},
        {4,new int[]{6,2,2}},
        {5,new int[]{6,3,2}},
        {6,new int[]{6,3,3}},
        {7,new int[]{6,3,3}},
        {8,new int[]{6,3,3}},
        {9,new int[]{6,4,3}},
        {10,new int[]{6,4,3}},
        {11,new int[]{6,6,6}},
    };
    #endregion

    /// <summary>
    /// GetMonsterExp indexes this array with the grade's integer value, so that value must be below
    /// 5.
    /// </summary>
    public static int[] GRADEEXPS = new int[] { 1, 2, 3, 4, 5 };//小怪初始经验

    /// <summary>
    /// Values are either fixed numbers or formulas with the LV placeholder. For "dodge" at level
    /// 20, FormulaReplace gives "20*0.3", which Evaluator.Eval reduces to 6. The "attack" key comes
    /// from the ATTACK animation constant, which has the same text.
    /// </summary>
    public static Dictionary<string,string> COMBATCALC = new Dictionary<string, string>(){
        {"life","1.0"},
        {"maxLife","1.0"},
        {ATTACK,"1.6"},
        {"phyDefend","5.0"},
        {"realInjury","1.6"},
        {"crit","LV * 0.45"},
        {"penetrated","LV * 1.0"},
        {"tenacity","LV * 0.45"},
        {"hitrate","LV * 0.16"},
        {"dodge","LV * 0.3"},
        {"landPhase","LV * 1.5"},
        {"firePhase","LV * 1.5"},
        {"windPhase","LV * 1.5"},
        {"waterPhase","LV * 1.5"},
        {"landResistance","LV * 1.5"},
        {"fireResistance","LV * 1.5"},
        {"windResistance","LV * 1.5"},
        {"waterResistance","LV * 1.5"}  
    };

    public static int[] SHOPEQUIPMENGTSELL = new int[]{1,2,5,10};

    /// <summary>
    /// Class ids for blood, mana and experience items, listed here as directly usable.
    /// </summary>
    public static string[] DIRECTUSE = new string[]{BLOOD_CLASS_ID, MANA_CLASS_ID, EXP_CLASS_ID};

    public static int[] COVERSTONECOIN = new int[] { 10, 30 };
    public static int[] COVERSTONEEXP = new int[] { 10, 20 };
    public static int[] TREASUREBOXNUM = new int[] { 2, 3 };

    /// <summary>
    /// Maps each box type to the resource name constants declared above.
    /// </summary>
    public static Dictionary<BoxType, string> BOXPATH = new Dictionary<BoxType, string>(){
        {BoxType.COMMON,COMMONBOXPATH},
        {BoxType.SENIOR,SENIORBOXPATH}
    };
    public static int[] COMMONBOXWEIGHT = new int[] { 3, 1};
    public static int[] SENIORBOXWEIGHT = new int[] { 2, 1};

    /// <summary>
    /// Score values are plain mutable ints, not constants.
    /// </summary>
    public static int CHAPTERSCORE = 100;
    public static int COVERSCORE = 1;
    public static int KILLCOMMON = 1;
    public static int KILLRARE = 5;
    public static int KILLELITE = 10;
    public static int KILLBOSS = 1000;
    public static int PREFACTSCORE = 100;

    public static int[] TAKERATES = new int[] { 30,25,20,15}; //首通概率
    #region 资源
    /// <summary>
    /// StoneResources and WallResources list the same four asset names.
    /// </summary>
    public static string[] StoneResources = new string[]{"障碍物1","障碍物2","障碍物3","障碍物4"};    //不可踏足障碍
    public static string[] WallResources = new string[]{"障碍物1","障碍物2","障碍物3","障碍物4"};   //墙体
    public static string[] CommonResources = new string[] { "块1","块2"};                   //普通地板
    /// <summary>
    /// Each floor name in CommonResources has a translucent counterpart here, so a lookup with
    /// either name from that array succeeds.
    /// </summary>
    public static Dictionary<string, string> TranslucentResources = new Dictionary<string, string>() { 
        {"块1","透块1"}, 
        {"块2", "透块2"},
    };           //透明地板
    /// <summary>
    /// "门" appears both here and in DoorResources.
    /// </summary>
    public static string[] ExitResources = new string[]{"通过门","门"};   //门
    public static string[] DoorResources =new string[]{"门"}; //关闭的门
    public static string[] ShopResources = new string[]{"shop"};
    public static string[] FrameResources =new string[]{"右边墙1","右边墙2"};     //左右边边框
    #endregion

    public static float HalfOfScreenWidth = 0f;
    public static float HalfOfScreenHeight = 0f;

    /// <summary>
    /// The midpoint in normalized coordinates, matching a centered pivot or anchor.
    /// </summary>
    public static Vector2 Center = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// Evaluates arithmetic text in two stages. BuildingRPN filters the input and converts it to
    /// space-separated reverse Polish notation using an operator stack, then GetFormulaResult scans
    /// that text and reduces it on a value stack. Every failure is reported as a null result rather
    /// than an exception.
    /// </summary>
    public class Evaluator//表达式计算器
    {
        public Evaluator()
        {
        }
        /// <summary>
        /// Empty or all-whitespace input returns null without building an evaluator; the statement
        /// itself must not be null, since Trim is called on it.
        /// </summary>
        public static object Eval(string statement)
        {
            if (statement.Trim() != string.Empty)
            {
                Evaluator eav = new Evaluator();
                return eav.GetFormulaResult(statement);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        ///  计算表达式的值
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private object GetFormulaResult(string s)
        {
            // Only the exact empty string is caught here; whitespace-only text has already been
            // filtered out by Eval.
            if (s == string.Empty)
            {
                return null;
            }
            // For "2+3*4" the RPN text is "2 3 4 * + ", which reduces to 14.
            string reverseP = BuildingRPN(s);//获取逆波兰式;
            string sub = string.Empty;
            Stack opeStack = new Stack();
            double rightOperand, leftOperand = 0;
            char p = ' ';
            StringBuilder number = new StringBuilder();
            // Digits, '.' and ',' collect into number, and a space flushes them as one double. An
            // operator pops two values, and because BuildingRPN always writes a space before each
            // operator it emits, a pending number is pushed before its operator is read.
            for (int i = 0; i < reverseP.Length; i++)
            {
                p = reverseP[i];
                if (char.IsDigit(p) || p == '.' || p == ',')
                {
                    number.Append(p);
                }
                else if (p == ' ' && number.Length > 0)
                {
                    try
                    {
                        sub = number.ToString();                 //截取下来的数字放到栈中
                        opeStack.Push(Convert.ToDouble(sub));
                    }
                    catch
                    {
                        return null;
                    }
                    // A fresh builder starts the next number, so digits from consecutive numbers
                    // are never joined.
                    number = new StringBuilder();
                }
                else if (p == '+' || p == '-' || p == '*' || p == '/' || p == '%' || p == '^')
                {
                    // Runs of spaces fall through every branch because number is empty, which is
                    // why the double spaces BuildingRPN can emit do no harm.
                    if (opeStack.Count > 0)
                    {
                        rightOperand = Convert.ToDouble(opeStack.Pop());  //出栈两个数字进行运算  优先压出右边的数，否则-和/运算会出错。
                    }
                    else
                    {
                        // An operator with no operand available pushes 0 and stops the scan, so
                        // the returned result is 0.
                        opeStack.Push(0);
                        break;
                    }
                    if (opeStack.Count > 0)
                    {
                        leftOperand = Convert.ToDouble(opeStack.Pop());
                    }
                    else
                    {
                        // With only one operand available, that operand goes back on the stack and
                        // the scan stops, so it becomes the result.
                        opeStack.Push(rightOperand);
                        break;
                    }
                    switch (p)
                    {
                        case '+':
                            opeStack.Push(leftOperand + rightOperand);
                            break;
                        case '-':
                            opeStack.Push(leftOperand - rightOperand);
                            break;
                        case '*':
                            // A zero right operand pushes 0.0 directly instead of computing the
                            // product.
                            if (rightOperand == 0)
                            {
                                opeStack.Push(0.0);
                            }
                            else
                            {
                                opeStack.Push(leftOperand * rightOperand);
                            }
                            break;
                        case '/':
                            // Division by zero does not throw: the left operand is pushed
                            // unchanged, so "6/0" evaluates to 6.
                            if (rightOperand == 0)
                            {
                                opeStack.Push(leftOperand / 1);   //遇到错误继续运行
                            }
                            else
                            {
                                opeStack.Push(leftOperand / rightOperand);
                            }
                            break;
                        case '%':
                            opeStack.Push(leftOperand % rightOperand);
                            break;
                        case '^':
                            if (leftOperand > 0)
                            {
                                opeStack.Push(Math.Pow(leftOperand, rightOperand));
                            }
                            break;
                    }
                }
                else if (p == '!')
                {
                    opeStack.Push(-Convert.ToDouble(opeStack.Pop()));
                }
            }
            // A valid expression leaves exactly one value on the stack; any other count gives
            // null.
            if (opeStack.Count > 1)
            {
                return null; //缺少操作符
            }
            else if (opeStack.Count == 0)
            {
                return null; //缺少操作数
            }
            return opeStack.Pop();          //弹出最终结果
        }
        /// <summary>
        /// 构建逆波兰式
        /// </summary>
        /// <param name="s">需要推导的中缀表达式</param>
        /// <returns></returns>
        private string BuildingRPN(string s)
        {
            // The first pass keeps only digits, ',', '.', parentheses and + - * /, so letters,
            // spaces and every other character are dropped; "LV * 2" becomes "*2".
            StringBuilder expStr = new StringBuilder(s);   //将中缀转换为前序逆波兰式
            Stack signStack = new Stack();
            StringBuilder outStr = new StringBuilder();
            char p = ' ';
            for (int i = 0; i < expStr.Length; i++)
            {
                p = expStr[i];
                // Digits and ',' are copied here. Digits then fall to the switch's default, so
                // each kept character is written exactly once.
                if (char.IsDigit(p) || p == ',')
                {
                    outStr.Append(p);                 //过滤字符串，只保留 ‘0’ - ‘9’ ，‘.’ "," 字符
                }
                switch (p)
                {
                    case '(':
                    case ')':
                    case '*':
                    case '+':
                    case '-':
                    case '.':
                    case '/':
                        outStr.Append(p);
                        break;
                    default:
                        break;
                }
            }
            // The second pass is a shunting-yard conversion over the filtered text.
            expStr = new StringBuilder(outStr.ToString());
            outStr = new StringBuilder();
            for (int i = 0; i < expStr.Length; i++)
            {
                // Digits and dots go straight to the output, so a multi-digit number such as
                // "0.45" stays in one piece.
                if (char.IsDigit(expStr[i]) || expStr[i] == '.')
                {
                    outStr.Append(expStr[i]);
                }                 //字符为数字，直接输出
                else if (expStr[i] == '+' || expStr[i] == '-' || expStr[i] == '*' || expStr[i] == '/')//操作符
                {
                    // Pops stacked operators of equal or higher precedence before pushing the new
                    // one, which makes operators left-associative: "8-3-2" becomes "8 3 - 2 -" and
                    // evaluates to 3.
                    while (signStack.Count > 0)
                    {
                        p = (char)signStack.Pop();
                        if (p == '(')
                        {
                            signStack.Push(p);
                            break;
                        }                  //弹出的是左括弧
                        if (Power(p) < Power(expStr[i]))//比较操作符的优先级，低的重新压入栈，高的进行输出
                        {
                            signStack.Push(p);
                            break;
                        }
                        outStr.Append(' ');
                        outStr.Append(p);
                    }
                    // The space written after pushing the operator ends the number before it, and
                    // each popped operator is written as " p".
                    signStack.Push(expStr[i]);
                    outStr.Append(' ');
                }
                else if (expStr[i] == '(')  //左括弧压入栈中
                {
                    // The space after '(' separates what came before from the numbers inside the
                    // bracket.
                    signStack.Push('(');
                    outStr.Append(' ');
                }
                else if (expStr[i] == ')')  //遇到右括弧，则弹出做截至括弧的值
                {
                    // Pops and writes operators until the matching '(' is found; the '(' itself is
                    // discarded. If no '(' exists, the stack is simply emptied.
                    while (signStack.Count > 0)
                    {
                        p = (char)signStack.Pop();
                        if (p != '(')
                        {
                            outStr.Append(' ');
                            outStr.Append(p);
                            outStr.Append(' ');
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // After the filter, only ',' can reach this branch; it is copied so the
                    // evaluator treats it as part of a number.
                    outStr.Append(expStr[i]);
                }

            }
            // Operators still on the stack are written last, the most recently pushed first.
            while (signStack.Count > 0)//出栈空
            {
                outStr.Append(' ');
                outStr.Append(signStack.Pop());
            }
            // The trailing space flushes the final number in the evaluator; without it, a lone "5"
            // would never be pushed and the result would be null.
            outStr.Append(' ');
            return FormatSpace(outStr.ToString());
        }
        /// <summary>
        /// 比较操作符的优先级 + - 1 * / 2
        /// </summary>
        /// <param name="opr"></param>
        /// <returns></returns>
        private static int Power(char opr)
        {
            // '(' and any other character get 0, so an open bracket on the stack never outranks an
            // incoming operator.
            switch (opr)
            {
                case '+':
                case '-':
                    {
                        return 1;
                    }
                case '*':
                case '/':
                    {
                        return 2;
                    }
                default:
                    {
                        return 0;
                    }
            }
        }
        /// <summary>
        /// 格式化函数
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static string FormatSpace(string s)
        {
            // Both branches append the current character, so the returned string has the same
            // characters as the input.
            StringBuilder outStr = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s.Length > i + 1 && s[i] == ' ' && s[i + 1] == ' ')
                {
                    outStr.Append(s[i]);
                }
                else
                {
                    outStr.Append(s[i]);
                }

            }
            return outStr.ToString();
        }
    }

    #region 获得怪物掉落
    /// <summary>
    /// The experience amount is level times the grade's base value; level 4 with the grade at index
    /// 2 gives 4 × 3 = 12.
    /// </summary>
    public static Dbase GetMonsterExp(int level, Grade grade)
    {
        Dbase attach = new Dbase(
            "type", "exp", "num", level * GRADEEXPS[(int)grade]);

        LogMgr.Instance.Debug("获得 {0} 点经验", level * GRADEEXPS[(int)grade]);
        return attach;
    }

    /// <summary>
    /// Coins are level times MONSTERDROPCOINOCOUNT, so level 3 gives 30.
    /// </summary>
    public static Dbase GetMonsterCoin(int level)
    {
        Dbase attach = new Dbase(
            "type", "money", "num", level * MONSTERDROPCOINOCOUNT);
        LogMgr.Instance.Debug("获得 {0} 金币", level * MONSTERDROPCOINOCOUNT);
        return attach;
    }

    /// <summary>
    /// The bonus builders take a ready-made amount and do not scale it by level.
    /// </summary>
    public static Dbase GetBonusCoin(int count)
    {
        return new Dbase("type", "money", "num", count);
    }

    public static Dbase GetBonusExp(int count)
    {
        return new Dbase("type", "exp", "num", count);
    }

    /// <summary>
    /// Item rewards carry classId and type "item"; amount defaults to a single item.
    /// </summary>
    public static Dbase GetBonusByKey(string key, int amount = 1)
    {
        return new Dbase("classId",key,"num",amount, "type", "item");
    }

    /// <summary>
    /// Always a single key, using KEY_CLASS_ID.
    /// </summary>
    public static Dbase GetMonsterKey()
    {
        Dbase attach = new Dbase("classId", KEY_CLASS_ID, "num", 1 , "type","item");
        LogMgr.Instance.Debug("获得一把钥匙");
        return attach; 
    }
    
#region 掉落装备
    /// <summary>
    /// Rolls one upgraded equipment drop for a monster grade. Each grade can upgrade only to one
    /// fixed quality, and when the roll fails the result stays WHITE and the method returns null,
    /// so callers must handle null. Grades without a case, such as MAX, always give null.
    /// </summary>
    public static Dbase GetEquipmentPrize(Grade grade)
    {
        // Flattens chapter and level into one overall level: chapter 2, level 5 gives 1 × 21 + 5 =
        // 26.
        int curLevel = (SweeperMgr.Instance.ChapterID - 1) * BOSSCHAPTERLEVEL + SweeperMgr.Instance.Level; 
        
        // Integer division groups overall levels into tens after adding 4: level 26 gives 30/10 =
        // 3, and levels 1 to 5 give 0.
        int curchapter = (curLevel + 4) / 10;
        // A group of 0 maps to equipment level 1, and other groups are multiplied by 5, so group 3
        // asks for level 15.
        curchapter = curchapter==0?1:curchapter*5;

        EquipQuality quality = EquipQuality.WHITE;
        // abord is added to the level term in each grade's chance below, so a higher value raises
        // the chance.
        int abord = Player.Curr.ChapterData.Level;
        // The roll is compared against the chance with <=, so a chance of 20 accepts any roll from
        // 0 to 20.
        int rand = RandomEx.Instance.Next(100);
        int chapter = SweeperMgr.Instance.ChapterID;
        int level = SweeperMgr.Instance.Level;
        float gailv = 0f;

        switch(grade){
            case Grade.COMMON:
            // Chance falls with chapter to the power 1.75. In chapter 1, level 3, abord 0: (7 + 0)
            // × 2.5 + 2.5 = 20; in chapter 2 the same term is divided by about 3.36, giving about
            // 5.95.
            gailv  = 1 / (float)Math.Pow(chapter, 1.75) * ((((level + 4) % 10) + abord) * 2.5f + 2.5f);
            if(rand <= gailv)
                quality  = EquipQuality.BLUE;
            break;
            case Grade.RARE:
            gailv  = 1/ (float)Math.Pow(chapter, 1.75) * ((((level + 4) % 10) + abord) * 1.25f + 1.25f);
            if(rand <=gailv)
                quality  = EquipQuality.PURPLE;
            break;
            case Grade.ELITE:
            gailv = 1 / (float)Math.Pow(chapter,1.75) * ((((level + 4) % 10) + abord) * 0.75f + 0.75f);
            if(rand <= gailv)
                quality  = EquipQuality.ORANGE;
            break;
            case Grade.BOSS:
            // A boss's chance depends only on the chapter: 100 in chapter 1, about 29.7 in chapter
            // 2.
            gailv = 1 / (float)Math.Pow(chapter,1.75) * 100;
            if(rand <= gailv)
                quality = EquipQuality.ORANGE;
            break;
        }
        // Only an upgraded roll spends the extra random draw and builds an item.
        if(quality != EquipQuality.WHITE){
            // The equipment type comes from RandomEx.Instance.Next(1, 7), cast directly to
            // EquipType.
            EquipType type = (EquipType)RandomEx.Instance.Next(1, 7);//产出装备类型
            string equipClassID = EquipmentMgr.Instance.GetClassIdByLevelType(curchapter, type);            //获取装备

            // The generated attributes are stored under "extre" in the returned record.
            Dbase attach = EquipmentMgr.Instance.GenerateAttribute(equipClassID, quality);

            return new Dbase
            {
                {"classId", equipClassID },
                {"num", 1 },
                {"type", "item"},
                {"extre",attach}
            };
        }
        return null;
    }

    /// <summary>
    /// Same level-to-equipment-level mapping as GetEquipmentPrize, but with no chance roll: it
    /// always returns an item of the requested quality, WHITE by default.
    /// </summary>
    public static Dbase GetRandomEquip(EquipQuality quality = EquipQuality.WHITE)
    {
        int curLevel = (SweeperMgr.Instance.ChapterID - 1) * BOSSCHAPTERLEVEL + SweeperMgr.Instance.Level;
        int curchapter = (curLevel + 4) / 10;
        curchapter = curchapter==0?1:curchapter*5;

        EquipType type = (EquipType)RandomEx.Instance.Next(1, 7);
        string equipClassID = EquipmentMgr.Instance.GetClassIdByLevelType(curchapter, type);
        Dbase attach = EquipmentMgr.Instance.GenerateAttribute(equipClassID, quality);

        return new Dbase
            {
                {"classId", equipClassID },
                {"num", 1 },
                {"type", "item"},
                {"extre",attach}
            };
    }
    
#endregion


#region 灭世弯刀
    /// <summary>
    /// Builds the starting weapon from a copy of the level 1 arms entry, then fixes its quality,
    /// mastery and base attack, and clears the extra and mastery attribute strings.
    /// </summary>
    public static Dbase GetBeginKnife()
    {
        string equipClassID = EquipmentMgr.Instance.GetClassIdByLevelType(1,EquipType.ARMS);
        Dbase equipementInfo =  EquipmentMgr.Instance.GetcEquipmentInfo(equipClassID);
        // The record is copied first so that the fields added below do not change the stored
        // equipment info.
        Dbase result = EquipmentMgr.Instance.CopyEuipment(equipementInfo);
        result.Add("quality",COMMONQUALITY);
        result.Add("mastery",1);
        result.Add("baseAttributes","attack/24");
        result.Add("extreAttributes",string.Empty);
        result.Add("masteryAttributes",string.Empty);
        return result;
    }
#endregion
#endregion
    /// <summary>
    /// 格式化数字，超过9999显示为K，超过9999999显示为M
    /// </summary>
    /// <param name="number"></param>
    /// <returns></returns>
    public static string FormateNumber(int number)
    {
        // Values above 9,999,000 use integer millions, and values above 9,999 use integer
        // thousands: 12,345,678 gives "12M", 54,321 gives "54K", and 9,999 or any negative number
        // prints as is.
        if (number > (9999 * 1000))
        {
            return string.Format("{0}M", number / (1000 * 1000));
        }
        else if (number > 9999)
        {
            return string.Format("{0}K", number / 1000);
        }
        return number.ToString();
    }

    /// <summary>
    /// Extension method that returns the first EnumDescriptionAttribute text on the enum field, or
    /// the field name when the attribute is absent.
    /// </summary>
    public static string GetDescription(this System.Enum value)
    {
        if (value == null)
        {
            throw new System.ArgumentException("value is null");
        }

        string description = value.ToString();

        // The field is looked up by the ToString name, so this depends on the value being a single
        // named member.
        FieldInfo fieldInfo = value.GetType().GetField(description);
        EnumDescriptionAttribute[] attributes = (EnumDescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(EnumDescriptionAttribute), false);

        if (attributes != null && attributes.Length > 0)
        {
            description = attributes[0].Description;
        }

        return description;
    }

    //替换
    public static string FormulaReplace(int level, string formula)
    {
        // Replaces every "LV" with the level, then removes all spaces: level 10 turns "LV * 0.45"
        // into "10*0.45".
        string temp = formula.Replace("LV",level.ToString());
        return temp.Replace(" ", string.Empty);
    }

    /// 数学浮点误差的比较
    /// <summary>
    /// 精度范围  
    /// </summary>
    public static bool  Compare(float a, float b, float epsilon = 0.00001f)
    {
        // Values count as equal when they differ by no more than epsilon; the bound is inclusive.
        return Mathf.Abs(a - b) <= epsilon;
    }
    /// <summary>
    /// 比较 Vector2 中的 x,y 是否相等
    /// </summary>
    public static bool Compare(Vector2 a, Vector2 b, float epsilon = 0.00001f)
    {
        return Compare(a.x, b.x, epsilon) && Compare(a.y, b.y, epsilon);
    }
    /// <summary>
    /// 比较 Vector3 中的 x,y,z 是否相等
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="epsilon"></param>
    /// <returns></returns>
    public static bool Compare(Vector3 a, Vector3 b, float epsilon = 0.00001f)
    {
        return Compare(a.x, b.x, epsilon) && Compare(a.y, b.y, epsilon) && Compare(a.z, b.z, epsilon);
    }
    /// <summary>
    /// 是否大于
    /// </summary>
    public static bool More(float a, float b, float epsilon = 0.00001f)
    {
        // More and Less are strict: a difference of exactly epsilon or less counts as neither, so
        // More(1.000005f, 1f) is false.
        float ret = a - b;
        return ret > 0 && Mathf.Abs(ret) > epsilon;
    }
    /// <summary>
    /// 是否小于
    /// </summary>
    public static bool Less(float a, float b, float epsilon = 0.00001f)
    {
        float ret = a - b;
        return ret < 0 && Mathf.Abs(ret) > epsilon;
    }

    /// <summary>
    /// 获得 a 到 b 在 x,y 上的最大轴向距离
    /// </summary>
    public static float Distance(Vector3 a, Vector3 b)
    {
        // Chebyshev distance on x and y with z ignored: (3,1,0) to (0,-1,5) gives max(3, 2) = 3.
        Vector3 vec = a - b;
        vec.x = Mathf.Abs(vec.x);
        vec.y = Mathf.Abs(vec.y);
        return vec.x > vec.y ? vec.x : vec.y;
    }
    /// 方向相关///
    // 所有方向
    public static GDirection[] AllDirection
    {
        // Built on first read and shared afterwards; every caller gets the same array instance, so
        // any change to its elements is seen by all callers.
        get
        {
            if(allDirection == null)
            {
                //只记算一次
                BuildAllDirection();
            }

            return allDirection;
        }
    }

    /// <summary>
    /// 扩展的方向
    /// </summary>
    public static GDirection[] AllDirectionEx
    {
        get
        {
            if(allDirectionEx == null)
            {
                //只记算一次
                BuildAllDirectionEx();
            }

            return allDirectionEx;
        }
    }

    /// <summary>
    /// 生成全方向
    /// </summary>
    public static void BuildAllDirection()
    {
        // The eight directions: four straight ones first, then the four diagonals. Calling this
        // again replaces the cached array.
        allDirection = new GDirection[]
        {
            GDirection.LEFT,
            GDirection.RIGHT,
            GDirection.UP,
            GDirection.DOWN,
            GDirection.LEFTUP,
            GDirection.LEFTDOWN,
            GDirection.RIGHTUP,
            GDirection.RIGHTDOWN,
        };
    }

    /// <summary>
    /// 扩展的方向
    /// </summary>
    public static void BuildAllDirectionEx()
    {
        // Only the four straight directions, in the same order as the start of AllDirection.
        allDirectionEx = new GDirection[]
        {
            GDirection.LEFT,
            GDirection.RIGHT,
            GDirection.UP,
            GDirection.DOWN,
        };
    }

    /// <summary>
    /// 计算方向,只有直线才有效
    /// </summary>
    /// <param name="start"></param>
    /// <param name="end"></param>
    /// <returns></returns>
    public static GDirection CalcDirection(Vector2 start,Vector2 end)
    {
        // Only axis-aligned moves give a direction. Diagonal moves and identical points, within
        // the Compare tolerance, give INVALID.
        GDirection ret = GDirection.INVALID;
        // Equal x within tolerance means vertical movement, so y decides between UP and DOWN.
        if(Compare(end.x,start.x))
        {
            //垂直
            if(More(end.y,start.y))
                ret = GDirection.UP;
            else if(Less(end.y,start.y))
                ret = GDirection.DOWN;
        }
        else if(Compare(end.y,start.y))
        {
            //水平
            if(More(end.x,start.x))
                ret = GDirection.RIGHT;
            else if (Less(end.x,start.x))
                ret = GDirection.LEFT;
        }

        return ret;
    }

    /// <summary>
    /// 更好的方向获取机制
    /// </summary>
    /// <param name="curPos"></param>
    /// <param name="nextPos"></param>
    /// <returns></returns>
    public static GDirection GetDirectionEx(Vector3 curPos,Vector3 nextPos)
    {
        // Only the horizontal component is checked, with an exact float comparison, so any
        // non-zero dx picks LEFT or RIGHT whatever dy is.
        float dx = nextPos.x - curPos.x;
        if(dx == 0)
            return GDirection.INVALID;
        else
            return dx > 0 ? GDirection.RIGHT : GDirection.LEFT;
    }
    

    /// <summary>
    /// 获取指定目标的方向
    /// </summary>
    /// <param name="curPos"></param>
    /// <param name="nextPos"></param>
    /// <returns></returns>
    public static GDirection GetDirection(MPos curPos, MPos nextPos)
    {
        // Grid positions use integer differences, so no tolerance is needed.
        int dx = nextPos.x - curPos.x;
        int dy = nextPos.y - curPos.y;
        // Horizontal check comes first, so identical positions (dx and dy both 0) return LEFT.
        if (dy == 0)
        {
            if (dx > 0)
                return GDirection.RIGHT;
            else
                return GDirection.LEFT;
        }

        if (dx == 0)
        {
            if (dy > 0)
                return GDirection.UP;
            else
                return GDirection.DOWN;
        }

        // Here both dx and dy are non-zero, so one of the four diagonals is returned.
        if (dx > 0)
        {
            if (dy > 0)
                return GDirection.RIGHTUP;
            else
                return GDirection.RIGHTDOWN;
        }
        else if (dx < 0)
        {
            if (dy > 0)
                return GDirection.LEFTUP;
            else
                return GDirection.LEFTDOWN;
        }

        //不可能
        return GDirection.DOWN;
    }

    public static GDirection GetContraryDir(GDirection dir)
    {
        // Each direction maps to its opposite, so applying this twice gives back the original
        // direction.
        switch (dir)
        {
            case GDirection.UP:
                return GDirection.DOWN;
            case GDirection.DOWN:
                return GDirection.UP;
            case GDirection.LEFT:
                return GDirection.RIGHT;
            case GDirection.RIGHT:
                return GDirection.LEFT;
            case GDirection.LEFTUP:
                return GDirection.RIGHTDOWN;
            case GDirection.LEFTDOWN:
                return GDirection.RIGHTUP;
            case GDirection.RIGHTUP:
                return GDirection.LEFTDOWN;
            case GDirection.RIGHTDOWN:
                return GDirection.LEFTUP;
            // INVALID and any unlisted value give DOWN.
            default:
                return GDirection.DOWN;
        }
    }

    /// <summary>
    /// 是否是循环动画
    /// </summary>
    /// <param name="animation"></param>
    /// <returns></returns>
    public static bool IsLoop(string animation)
    {
        // Matched against the animation constants, so the names must match exactly, including
        // case.
        switch(animation)
        {
            case WALK:
            case STANDBY:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Maps item types to the class id constants. Any other type calls
    /// AssertX.CheckCondition(false) and then falls through to return null.
    /// </summary>
    public static string GetItemClassID(ItemType type)
    {
        switch (type)
        {
            case ItemType.MAGNIFIER:
                return MAP_CLASS_ID;
            case ItemType.BOMB:
                return BOMB_CLASS_ID;
            case ItemType.PICKAKE:
                return PACKAKE_CLASS_ID;
            case ItemType.KEY:
                return KEY_CLASS_ID;
            case ItemType.COIN:
                return COIN_CLASS_ID;
            case ItemType.LIFE:
                return BLOOD_CLASS_ID;
            case ItemType.MANA:
                return MANA_CLASS_ID;
            case ItemType.TREASURE:
                return TREASURE_CLASS_ID;
            case ItemType.EXP:
                return EXP_CLASS_ID;
            default:
                AssertX.CheckCondition(false);
                break;
        }
        return null;
    }

    /// <summary>
    /// Returns the point on segment a–b nearest to c by projecting c onto the line and clamping to
    /// the ends. For a=(0,0), b=(4,0), c=(1,3): dot = 4, length squared = 16, t = 0.25, giving
    /// (1,0).
    /// </summary>
    public static Vector2 NearestSegment(Vector2 a, Vector2 b, Vector2 c)
    {
        // A zero-length segment would make the divisor below 0, so it returns a directly.
        if (a == b)
        {
            return a;
        }

        Vector2 ab = b - a;
        Vector2 ac = c - a;
        float result = Vector2.Dot(ab, ac);
        // A negative projection lies before a, and one beyond the squared length lies past b; both
        // clamp to an endpoint before any division.
        if (result < 0)
        {
            return a;
        }

        float d = Vector2.Dot(ab, ab);
        if (result > d)
        {
            return b;
        }
        result = result / d;
        return a + (result * ab);
    }

    /// <summary>
    /// Finds the nearest point on the rectangle's outline by checking all four edges. For xMin 0,
    /// xMax 4, yMin 0, yMax 2 and c=(5,1), the right edge wins with (4,1) at distance 1. A point
    /// inside the rectangle still maps to its nearest edge point.
    /// </summary>
    public static Vector2 NearestRect(Rect rect, Vector2 c)
    {
        // Here up is yMin and down is yMax; the four edges are walked in order as a closed loop.
        float left = rect.xMin;
        float right = rect.xMax;
        float up = rect.yMin;
        float down = rect.yMax;

        Vector2[] V = new Vector2[4];
        V[0] = NearestSegment(new Vector2(left, up), new Vector2(right, up), c);
        V[1] = NearestSegment(new Vector2(right, up), new Vector2(right, down), c);
        V[2] = NearestSegment(new Vector2(right, down), new Vector2(left, down), c);
        V[3] = NearestSegment(new Vector2(left, down), new Vector2(left, up), c);

        float[] D = new float[4];
        int index = -1;
        float n = float.MaxValue;
        for (int i = 0; i < D.Length; i++)
        {
            D[i] = Vector2.Distance(V[i], c);
            // Strict < keeps the earlier edge on ties, so a corner shared by two edges resolves to
            // the first edge checked.
            if (D[i] < n)
            {
                n = D[i];
                index = i;

            }
        }
        return V[index];
    }

    /// <summary>
    /// 判断字符串是否是数字
    /// </summary>
    /// <returns></returns>
    public static bool StringIsNumber(string str)
    {
        // Accepts only ASCII digits 0–9, with no sign, decimal point or spaces; since * allows
        // zero digits, the empty string also matches.
        Regex reg = new Regex("^[0-9]*$");
        return reg.IsMatch(str);
    }


    /// <summary>
    /// 广播分辨率变化
    /// </summary>
    public static void BroadcastSceenChanged()
    {
    }

    /// <summary>
    /// 获取开始的中点
    /// </summary>
    /// <param name="go"></param>
    public static Vector3 GetSpritePosition(this GameObject go, Vector2 coord)
    {
        // The object must have a SpriteRenderer, because its sprite is read without a check.
        SpriteRenderer renderer = go.GetComponent<SpriteRenderer>();
        Sprite spr = renderer.sprite;

        // Without a sprite there is no pivot to measure from, so the transform position itself is
        // returned.
        if(spr == null)
            return go.transform.position;

        //偏差的单位
        Vector2 offUnit = coord - spr.pivot;

        //请除以单位，转位真实设定
        Vector3 off = new Vector3(offUnit.x * spr.rect.width / spr.pixelsPerUnit, offUnit.y * spr.rect.height / spr.pixelsPerUnit);

        return go.transform.position + off;
    }


    /// <summary>
    /// Offsets the renderer's world position by coord minus the sprite pivot, with each axis scaled
    /// by the sprite rect size divided by pixelsPerUnit; when coord equals the pivot the transform
    /// position comes back unchanged. Rotation and scale of the transform are not applied.
    /// </summary>
    public static Vector3 GetSpritePosition(SpriteRenderer spr,Vector2 coord)
    {
        Sprite sp = spr.sprite;

        if (sp == null)
            return spr.transform.position;

        //偏差的单位
        Vector2 offUnit = coord - sp.pivot;

        //请除以单位，转位真实设定
        Vector3 off = new Vector3(offUnit.x * sp.rect.width / sp.pixelsPerUnit, offUnit.y * sp.rect.height / sp.pixelsPerUnit);

        return spr.transform.position + off;
    }

    /// <summary>
    /// Same offset as GetSpritePosition, but added to localPosition, so the result is in the
    /// parent's space.
    /// </summary>
    public static Vector3 GetSpriteLocalPosition(SpriteRenderer spr, Vector2 coord)
    {
        Sprite sp = spr.sprite;

        if (sp == null)
            return spr.transform.localPosition;

        //偏差的单位
        Vector2 offUnit = coord - sp.pivot;

        //请除以单位，转位真实设定
        Vector3 off = new Vector3(offUnit.x * sp.rect.width / sp.pixelsPerUnit, offUnit.y * sp.rect.height / sp.pixelsPerUnit);

        return spr.transform.localPosition + off;
    }
}
