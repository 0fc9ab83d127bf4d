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
            var errors = new List<Exception>();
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
                    try
                    {
                        actions[taskIndex]();
                    }
                    catch (Exception ex)
                    {
                        lock (errors) errors.Add(ex);
                    }
                    finally
                    {
                        reset.Set();
                    }
                }, i);
            }

            // On an STA thread, WaitAll with more than one handle throws. In that case each
            // action is awaited in turn. WaitAll throws for more than 64 actions.
            // An action's exception is thrown to the caller once all have ended.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                foreach (var reset in resets) reset.WaitOne();
            }
            else
            {
                WaitHandle.WaitAll(resets.ToArray());
            }
            foreach (var reset in resets) reset.Dispose();
            if (errors.Count > 0)
            {
                throw new AggregateException(errors);
            }
        }
    }
}
