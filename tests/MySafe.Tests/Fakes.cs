using System.Reflection;

namespace MySafe.Tests;

/// <summary>
/// Interface doubles for the collaborators that can't load here (the WPF app's own) or that a test
/// leaves out: the named members answer as given, the rest with defaults (a completed Task for a
/// plain Task).
/// </summary>
internal static class Fakes
{
    public static T Fake<T>(params (string Name, Func<object?> Call)[] calls) where T : class
    {
        var fake = DispatchProxy.Create<T, FakeProxy>();
        ((FakeProxy)(object)fake).Calls = calls.ToDictionary(c => c.Name, c => c.Call);
        return fake;
    }

    /// <summary>The arguments of the double's last call of a member, e.g. a handler it was given.</summary>
    public static object?[]? LastArgs(object fake, string name) => ((FakeProxy)fake).Args[name];

    public class FakeProxy : DispatchProxy
    {
        internal Dictionary<string, Func<object?>> Calls = new();
        internal Dictionary<string, object?[]?> Args = new();

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            Args[method!.Name] = args;
            return Calls.TryGetValue(method.Name, out var call) ? call()
                : method.ReturnType == typeof(Task) ? Task.CompletedTask
                : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
