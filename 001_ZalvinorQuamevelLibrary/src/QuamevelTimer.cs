using System.Threading;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 가상채널 응답 대기 타이머. 콜백의 state 로 자신을 넘긴다.
    /// </summary>
    public class QuamevelTimer
    {
        public string TimerGuid { get; }

        public Timer thredingTimer;

        public QuamevelTimer(string timerGuid, TimerCallback callback, int dueTime)
        {
            TimerGuid = timerGuid;
            thredingTimer = new Timer(callback, this, dueTime, Timeout.Infinite);
        }
    }
}
