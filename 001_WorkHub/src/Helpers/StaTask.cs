using System;
using System.Threading;
using System.Threading.Tasks;

namespace Work_Hub.Helpers
{
    /// <summary>
    /// يشغّل عملاً على خيط STA منفصل (حزمة ZKTeco COM تحتاج STA) ويرجع Task تنتهي بانتهائه.
    /// </summary>
    public static class StaTask
    {
        public static Task Run(Action action)
        {
            var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                    tcs.SetResult(null);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }
    }
}
