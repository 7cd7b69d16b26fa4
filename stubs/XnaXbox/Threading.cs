// Stand-in for Thread.SetProcessorAffinity, which only the Xbox 360's .NET Compact Framework had.
// Off the Xbox there are no hardware threads to pin to, so it does nothing. It lives in
// System.Threading so that callers with `using System.Threading;` find it.
namespace System.Threading
{
    public static class ThreadExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, int[] processorAffinity) { }
    }
}
