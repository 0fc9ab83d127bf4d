/*
 * Builds SQL text for the input table named by TableList.InputTableName and for the output tables
 * that TableList picks by deal_type. Values are inlined as quoted literals with single quotes
 * doubled by Escape, not passed as parameters. Insert_InputData expects its values in the order of
 * Input.GetArray, and the argument-free Delete methods clear whole tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DSDM.Class
{
    public static class Query
    {
        /// <summary>
        /// Doubles each single quote, so "a'b" becomes "a''b" inside '...'; null stays null, and
        /// string.Format then renders it as an empty string, giving ''.
        /// </summary>
        private static string Escape(string value)
        {
            if (value == null)
                return null;

            return value.Replace("'", "''");
        }

        public static string Insert_InputData(object[] inputData)
        {
            string query = string.Empty;
            string col = string.Empty;
            string value = string.Empty;
            List<string> list = new List<string>();

            foreach (var item in inputData)
            {
                // A null entry becomes SQL NULL rather than a quoted value.
                if (item == null)
                    col = "NULL";
                else
                {
                    value = item.ToString().Trim();
                    // Values are trimmed first, so "", "  " and "null" in any case also become SQL
                    // NULL instead of a quoted string.
                    if (string.IsNullOrEmpty(value) || value.ToUpper() == "NULL")
                        col = "NULL";
                    else
                        col = string.Format("'{0}'", Escape(value));
                }

                list.Add(col);
            }
            {
                string values = string.Join(", ", list);

                // The VALUES list must have exactly one entry for each of the 24 listed columns,
                // in the same order.
                query = string.Format(
@"
INSERT INTO " + TableList.InputTableName + "(scrap_no, grouping_id, company_code, cb_type, service_type, cb_code, search_type, " +
@"
certification_type, login_id, login_password, certification_name, certification_password, usb_pin_no,
deal_type, cb_no, start_date, end_date, cb_password, biz_no, 
flag1, flag2, flag3, category_type, request_seq_no)
VALUES 
({0})", values);


                return query;
            }
        }
        /// <summary>
        /// All three keys must match for a row to be deleted.
        /// </summary>
        public static string Delete_InputData(string grouping_id, string company_code, string scrap_no)
        {
            string query = string.Empty;
            query = string.Format(
@"
DELETE FROM {0} 
 WHERE grouping_id = '{1}' AND company_code = '{2}' AND scrap_no = '{3}'", TableList.InputTableName, Escape(grouping_id), Escape(company_code), Escape(scrap_no));


            return query;
        }
        /// <summary>
        /// Removes every row of the input table.
        /// </summary>
        public static string Delete_InputData()
        {
            string query = string.Empty;
            query = string.Format(
@"
DELETE FROM {0}", TableList.InputTableName);


            return query;
        }

        public static string Select_InputData(string grouping_id, string company_code, string scrap_no)
        {
            string query = string.Empty;
            query = string.Format(
@"
SELECT * FROM {0} 
 WHERE grouping_id = '{1}' AND company_code = '{2}' AND scrap_no = '{3}'", TableList.InputTableName, Escape(grouping_id), Escape(company_code), Escape(scrap_no));


            return query;
        }

        public static string Select_OutputData(string deal_type, string scrap_no)
        {
            string query = string.Empty;
            string tblName = string.Empty;

            // The output table depends on deal_type; Select filters by scrap_no alone, while
            // Delete below also requires company_code.
            tblName = TableList.GetOutputTableName(deal_type);

            query = string.Format(
@"
SELECT * FROM {0} 
 WHERE scrap_no = '{1}'"
, tblName, Escape(scrap_no));

            return query;
        }

        public static string Delete_OutputData(string deal_type, string company_code, string scrap_no)
        {
            string query = string.Empty;
            string tblName = string.Empty;

            tblName = TableList.GetOutputTableName(deal_type);

            query = string.Format(
@"
DELETE FROM {0} 
 WHERE company_code = '{1}' AND scrap_no = '{2}'"
, tblName, Escape(company_code), Escape(scrap_no));

            return query;
        }
        public static string Delete_OutputData()
        {
            string query = string.Empty;
            string querys = string.Empty;

            string[] tblName = TableList.GetOutputTableNames();
            foreach (var item in tblName)
            {
                query = string.Format(
    @"DELETE FROM {0}"
    , item);

                // Statements are joined with "; " and blank lines, and the returned text ends with
                // that separator.
                querys += query + "; \n\n";
            }
            return querys;
        }
    }
}
