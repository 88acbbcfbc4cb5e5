/*
 * Queues actions from any thread under one lock and runs them later, first in first out, on
 * whichever thread calls DoEvents.
 */
using System;
using System.Collections.Generic;

namespace VelbeNix
{
    public class Twitter_Dispatcher
    {
        public void BeginInvoke(Action action)
        {
            lock (m_SyncObject)
            {
                m_Actions.Add(action);
            }
        }

        public void CancelInvoke(Action action)
        {
            lock (m_SyncObject)
            {
                m_Actions.Remove(action);
            }
        }

        public void DoEvents()
        {
            Func<int> getWaiting = () =>
                {
                    lock (m_SyncObject)
                    {
                        return m_Actions.Count;
                    }
                };
            Func<Action> popWaiting = () =>
                {
                    lock (m_SyncObject)
                    {
                        if (0 < m_Actions.Count)
                        {
                            Action output = m_Actions[0];
                            m_Actions.RemoveAt(0);
                            return output;
                        }
                        return null;
                    }
                };

            // The lock is released before each action runs, so an action may call BeginInvoke, and
            // anything queued during the loop runs in this same call.
            while (0 < getWaiting())
            {
                Action waitingAction = popWaiting();
                // Another thread can empty the queue between the count check and the pop, so a
                // null result is skipped.
                if (null != waitingAction)
                    waitingAction();
            }
        }

        private object m_SyncObject = new object();
        private List<Action> m_Actions = new List<Action>();
    }
}
