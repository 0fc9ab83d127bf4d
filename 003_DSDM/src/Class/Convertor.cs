using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;

namespace DSDM.Class
{
    public static class Convertor
    {
        /// <summary>
        /// Throws on text that is not such JSON.
        /// </summary>
        public static DataGroup.InputWrapper JsonStringToInputWrapper(string json)
        {
            return JsonConvert.DeserializeObject<DataGroup.InputWrapper>(json);
        }

        public static string ObjectToJsonString(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// The rows as a JSON array of objects, column name to value, with separator between each
        /// name and its value (":", or "*" for the local agent, which turns it back).
        /// </summary>
        public static string DataTableToJsonString(DataTable dt, string separator)
        {
            List<string> rows = new List<string>();

            foreach (DataRow row in dt.Rows)
            {
                rows.Add("{" + string.Join(",", dt.Columns.Cast<DataColumn>().Select(col => JsonConvert.ToString(col.ColumnName) + separator + JsonConvert.SerializeObject(row[col]))) + "}");
            }

            return "[" + string.Join(",", rows) + "]";
        }

        /// <summary>
        /// null for text that does not parse.
        /// </summary>
        public static DataGroup.LoadResult JsonStringToLoadResult(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<DataGroup.LoadResult>(json);
            }
            catch
            {
                return null;
            }
        }
    }
}
