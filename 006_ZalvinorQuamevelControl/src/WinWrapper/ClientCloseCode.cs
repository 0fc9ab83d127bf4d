namespace Zalvinor.Quamevel.Control.WinWrapper
{
    /// <summary>
    /// 보안 채널 종료 코드. 1000 번대는 DCloudCore.Form_CloseEvent, 음수는 PreData / VDI 종료 처리에서 쓴다.
    /// </summary>
    public enum ClientCloseCode
    {
        HandShake = 1000,
        VmByWorkSocketBindFailed = 1001,
        ResourceDisconnect = 1002,
        AppVmPortListenFail = 1003,
        DisConnectCode = 1004,

        ConnectFailed = -2,
        VmByHostNameBindFailed = -3,
        VmByVdiWorkSocketBindFailed = -3,
        VdiPortListenFail = -4,
        PreDataCloseCode = -5,
    }
}
