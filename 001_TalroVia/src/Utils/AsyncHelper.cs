using System;
using System.Threading;
using System.Threading.Tasks;

namespace TalroVia.Utils
{
    /// <summary>
    /// Runs an async function to completion from synchronous code. The function starts on the
    /// thread pool, so a blocked UI thread cannot deadlock it.
    /// </summary>
    public static class AsyncHelper
    {
        static readonly TaskFactory factory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        public static void RunSync(Func<Task> func)
        {
            factory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            return factory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }
    }
}
