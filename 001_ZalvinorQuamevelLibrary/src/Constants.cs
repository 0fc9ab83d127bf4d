namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 클라이언트 종료 코드 (DCloudCore.Form_CloseEvent 에서 처리)
    /// </summary>
    public static class Constants
    {
        public const int ERROR_CODE_E1005 = 1005;
        public const int ERROR_CODE_E1006 = 1006;
        public const int ERROR_CODE_E1007 = 1007;
        public const int ERROR_CODE_E1009 = 1009;
    }
}
