using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Work_Hub.Helpers
{
    /// <summary>
    /// يشغّل عملاً على خيط STA واحد دائم يضخ الرسائل (Dispatcher) — حزمة ZKTeco COM تحتاج STA، وأجهزتها المنشأة
    /// عليه تبقى توصل أحداثها (OnPunchReceived) — ويرجع Task تنتهي بانتهاء العمل.
    /// </summary>
    public static class StaTask
    {
        private static readonly Lazy<Dispatcher> _sta = new Lazy<Dispatcher>(() =>
        {
            Dispatcher dispatcher = null;
            using var ready = new ManualResetEventSlim();
            var thread = new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return dispatcher;
        });

        public static Task Run(Action action)
        {
            var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            _sta.Value.BeginInvoke(new Action(() =>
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
            }));
            return tcs.Task;
        }
    }
}
