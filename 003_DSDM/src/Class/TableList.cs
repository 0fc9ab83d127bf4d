using System.Linq;

namespace DSDM.Class
{
    /// <summary>
    /// Tables of the local database (DSDM.sql): the jobs, and one table of collected rows per
    /// deal_type ("712_P"/"715_P" hold the items of 712/715).
    /// </summary>
    public static class TableList
    {
        public static string InputTableName { get { return "SCRAP_INPUT"; } }

        private static readonly string[] DealTypes = new string[] { "11", "21", "712", "712_P", "715", "715_P", "731", "732", "734", "735", "818" };

        public static string GetOutputTableName(string deal_type)
        {
            return "SCRAP_OUTPUT_" + deal_type;
        }

        public static string[] GetOutputTableNames()
        {
            return DealTypes.Select(GetOutputTableName).ToArray();
        }
    }
}
