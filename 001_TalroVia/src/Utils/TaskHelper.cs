using System;
using System.Threading.Tasks;

namespace TalroVia.Utils
{
    public static class TaskHelper
    {
        /// <summary>
        /// Calls get (on the thread pool) up to times times, delayMs apart, until ok accepts the
        /// result; returns the last result.
        /// </summary>
        public static async Task<T> RunNTime<T>(Func<T> get, Func<T, bool> ok, int times, int delayMs)
        {
            var result = default(T);
            for (var i = 0; i < times; i++)
            {
                if (i > 0)
                    await Task.Delay(delayMs);
                result = await Task.Run(get);
                if (ok(result))
                    break;
            }
            return result;
        }
    }
}
