using System;
using System.Threading;
using System.Collections.Generic;


namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 클라우드앱 프로세스의 비동기화
    /// </summary>
    public class DCloudParallel
    {
        /// <summary>
        /// 클라우드앱 프로세스 비동기화 실살
        /// </summary>
        /// <param name="actions">실행 프로세스</param>
        public static void Invoke(params Action[] actions)
        {
            if (actions == null)
            {
                throw new ArgumentException("action");
            }

            var resets = new List<ManualResetEvent>();
            for (int i = 0; i < actions.Length; i++)
            {
                // The event is declared inside the loop, so each work item captures and signals
                // its own event.
                var reset = new ManualResetEvent(false);
                resets.Add(reset);
                // The index is passed as state instead of being captured, because the loop
                // variable would otherwise be shared by all lambdas.
                ThreadPool.QueueUserWorkItem((index) =>
                {
                    var taskIndex = (int)index;
                    actions[taskIndex]();
                    reset.Set();
                }, i);
            }

            // On an STA thread, WaitAll with more than one handle throws. In that case only the
            // first finished action is awaited, and the others may still be running on return.
            // Either wait throws for more than 64 actions.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                WaitHandle.WaitAny(resets.ToArray());
            }
            else
            {
                WaitHandle.WaitAll(resets.ToArray());
            }
        }
    }
}
