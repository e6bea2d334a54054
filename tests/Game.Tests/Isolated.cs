using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

/// <summary>
/// Runs a test body in its own load context, so that each game starts with fresh static managers,
/// as each launch of the app does.
/// </summary>
public static class Isolated
{
    class GameContext : AssemblyLoadContext
    {
        public GameContext() : base(isCollectible: true) { }

        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            bool shared = name.Name.StartsWith("xunit") || name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft");
            return !shared && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }

    public static void Run(Type type, string method)
    {
        var context = new GameContext();
        try
        {
            var copy = context.LoadFromAssemblyPath(type.Assembly.Location).GetType(type.FullName);
            copy.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
        }
        catch (TargetInvocationException e)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        finally
        {
            context.Unload();
        }
    }
}
