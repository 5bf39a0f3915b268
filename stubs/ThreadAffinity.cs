// Stand-in for the Xbox 360 .NET Compact Framework's Thread.SetProcessorAffinity, which put a thread
// on one of the console's hardware threads. Here the operating system places threads, so it does
// nothing.
namespace System.Threading
{
    public static class ThreadAffinityExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, int hardwareThread)
        {
        }

        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads)
        {
        }
    }
}
