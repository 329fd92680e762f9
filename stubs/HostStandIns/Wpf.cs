// Stand-ins for WPF's System.Windows.MessageBox and System.Windows.Threading.Dispatcher:
// WPF does not exist for .NET on Linux. Only the members that MelleNix calls.
using System;
using System.Threading.Tasks;

namespace System.Windows
{
    public static class MessageBox
    {
        public static void Show(string messageBoxText)
        {
            Console.Error.WriteLine(messageBoxText);
        }
    }
}

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        [ThreadStatic]
        private static Dispatcher current;

        public static Dispatcher CurrentDispatcher => current ??= new Dispatcher();

        /// <summary>Queues the action to run on the thread pool and returns at once.</summary>
        public Task InvokeAsync(Action callback)
        {
            return Task.Run(callback);
        }
    }
}
