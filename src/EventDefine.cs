/// <summary>
/// Names of the event channels.
/// </summary>
public static class EventDefine
{
    public const string RefreshAttrbite = "RefreshAttrbite";
}
