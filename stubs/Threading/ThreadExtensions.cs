// Stands in for XNA's Xbox 360-only Thread.SetProcessorAffinity(params int[]).
// The Xbox hardware-thread numbers mean nothing on a desktop CPU, so the operating system keeps scheduling the thread.
namespace System.Threading
{
    public static class ThreadExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads)
        {
        }
    }
}
