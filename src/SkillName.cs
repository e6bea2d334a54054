/// <summary>
/// Holds skill names as string constants so code can name a skill by identifier instead of
/// repeating the literal. Because they are const, each value is copied into calling code at compile
/// time, so an edit takes effect only where callers are rebuilt. Several values extend another, as
/// MANGSHOUZHILI extends MANGSHOU and YUHEZHILI extends YUHE.
/// </summary>
public class SkillName 
{
    public const string FANZHEN = "反震";
    public const string BEITONG = "悲痛";
    public const string YEMANSHENGZHANG = "野蛮生长";
    public const string TUNSHI = "吞噬";
    public const string JIANYINGSHUPI = "坚硬树皮";
    public const string ZIRANHUDUN = "自然护盾";
    public const string NENGLIANGQIEQU = "能量窃取";
    public const string NVHOU = "怒吼";
    public const string SHIXUE = "嗜血";
    public const string YINGHUAPIFU = "硬化皮肤";
    public const string ZHANYI = "战意";
    public const string MANGSHOUZHILI = "蛮兽之力";
    public const string MANGSHOU = "蛮兽";
    public const string TAISHANYADING = "泰山压顶";
    public const string XUANYUN = "眩晕";
    public const string SHANGBI = "闪避";
    public const string JINDUWUQI = "浸毒武器";
    public const string SHENSHENGQIDAO = "神圣祈祷";
    public const string GEDANG = "格挡";
    public const string LIERENBIAOJI = "猎人标记";
    public const string GEBULINZHANHOU = "哥林布战吼";
    public const string LIANJI = "连击";
    public const string KUANGBAO = "狂暴";
    public const string ZHONGDU = "中毒";
    public const string JINGJIZHIHUAN = "荆棘之环";
    public const string YUHEZHILI = "愈合之力";
    public const string YUHE = "愈合";
    public const string FUHUAZHILI = "腐化之力";
    public const string FUHUA = "腐化";
}
