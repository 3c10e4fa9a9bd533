// Stand-in for Xamarin.Mac's Foundation namespace (the macOS host is not rebuilt here):
// only the members MBOX Migrator calls. There is no macOS main loop, so
// BeginInvokeOnMainThread runs the action at once on the calling thread, under one lock.
using System;

namespace Foundation
{
    public class NSObject
    {
        static readonly object MainThreadLock = new object();

        public void BeginInvokeOnMainThread(Action action)
        {
            lock (MainThreadLock)
            {
                action();
            }
        }
    }
}
