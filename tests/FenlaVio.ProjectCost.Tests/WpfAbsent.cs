using System;
using System.Reflection;

namespace System.Windows
{
    /// <summary>
    /// WPF does not run under Mono, but Mono's JIT resolves every call of a method it compiles,
    /// including the message box of an error path the tests never take. <see cref="WpfAbsent"/>
    /// hands it these two types for PresentationFramework.
    /// </summary>
    public enum MessageBoxResult
    {
        None,
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            throw new PlatformNotSupportedException(messageBoxText);
        }
    }
}

namespace FenlaVio.ProjectCost.Tests
{
    internal static class WpfAbsent
    {
        internal static void Register()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                args.Name.StartsWith("PresentationFramework,", StringComparison.Ordinal) ? typeof(WpfAbsent).Assembly : null;
        }
    }
}
