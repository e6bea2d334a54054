// Stand-in for the Bugly crash-report agent: no reports are sent here, so its calls do nothing.
public static class BuglyAgent
{
    public static void ConfigDebugMode(bool enable) { }
    public static void InitWithAppId(string appId) { }
    public static void EnableExceptionHandler() { }
}
