/*
 * Thin static pass-throughs to ThreadPool.QueueUserWorkItem that return the result of queuing the
 * work item.
 */
using System;
using System.Threading;

namespace Us.Standard.UsTools.Core
{
    public class SollaRexThreadPoolTools
    {
        public static Boolean QueueUserWorkItem(WaitCallback callBack)
        {
            return ThreadPool.QueueUserWorkItem(callBack);
        }

        public static Boolean QueueUserWorkItem(WaitCallback callBack, Object state)
        {

            return ThreadPool.QueueUserWorkItem(callBack, state);

        }

        /// <summary>
        /// preferLocal is passed through unchanged along with the typed state.
        /// </summary>
        public static Boolean QueueUserWorkItem<TState>(Action<TState> callBack, TState state, Boolean preferLocal)
        {
            return ThreadPool.QueueUserWorkItem<TState>(callBack, state, preferLocal);

        }
    }
}
