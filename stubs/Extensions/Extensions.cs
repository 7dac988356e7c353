// Stand-in for the maker's Extensions library: the DataSet and string helpers the module calls.
using System.Data;
using System.Globalization;
using System.Linq;
using ILStandardLIB;

namespace Extensions
{
    public static class DataExt
    {
        /// <summary>True when a table not named in tablesToIgnore (comma separated) has changes.</summary>
        public static bool IsModified(this DataSet ds, string tablesToIgnore)
        {
            var ignore = (tablesToIgnore ?? string.Empty).Split(',');
            return ds.Tables.Cast<DataTable>().Any(t => !ignore.Contains(t.TableName) && t.GetChanges() != null);
        }

        public static int ToIntegerV2(this string s) { return s.s2i(0); }

        public static double ToDoubleV2(this string s)
        {
            double d;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d) ? d : 0;
        }
    }
}
