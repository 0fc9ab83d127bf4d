namespace DSDM.Class
{
    /// <summary>
    /// Names of the job statuses sent to the service, for the log.
    /// </summary>
    public static class ScrapingStatus
    {
        public static string GetName(string status)
        {
            switch (status)
            {
                case "S": return "시작";
                case "E": return "종료";
                default: return status;
            }
        }
    }
}
