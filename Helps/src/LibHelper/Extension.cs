/*
 * Small extension helpers for URLs, DataRow arrays, comma-separated id lists and LitJson objects.
 */
using System.Linq;

namespace WELTETIA.LibHelper
{
    public static class Extension
    {
        public static string File(string url)
        {
            // The query string is dropped, then the text after the last slash is kept:
            // "/a/b.aspx?x=1" gives "b.aspx".
            string path = url.Split('?')[0];
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        public static System.Data.DataTable toDataTable(this System.Data.DataRow[] rows)
        {
            // With no rows there is no source table to clone, so the result has no columns.
            if (rows.Length == 0) return new System.Data.DataTable();
            System.Data.DataTable table = rows[0].Table.Clone();
            foreach (System.Data.DataRow row in rows) table.ImportRow(row);
            return table;
        }

        public static string[] toArray(this string ids)
        {
            // Empty entries are dropped, so "1,,2," gives two ids.
            return ids.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        public static string getValue(this LitJson.JsonData json, string name)
        {
            return json.Keys.Contains(name) ? json[name].ToString() : "";
        }
    }
}
