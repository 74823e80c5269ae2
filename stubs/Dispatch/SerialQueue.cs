// Stand-in for the Dispatch library's SerialQueue (no package registry serves it): only the member
// 011 calls. DispatchAsync returns at once; the actions run on a pool thread one after another,
// in the order they were handed in.
using System;
using System.Threading.Tasks;

namespace Dispatch
{
    public class SerialQueue
    {
        private readonly object _lock = new object();
        private Task _last = Task.FromResult(0);

        public void DispatchAsync(Action action)
        {
            lock (_lock)
            {
                _last = _last.ContinueWith(t => action(), TaskScheduler.Default);
            }
        }
    }
}
