// Stand-in for the ExcelDataReader.DataSet package, which NuGet does not serve here: only the
// AsDataSet() extension that ExcelReader calls. One DataTable per sheet, named after the sheet,
// one DataRow per record; empty cells are DBNull.
using System.Data;

namespace ExcelDataReader {
    public static class ExcelDataReaderDataSetExtensions {
        public static DataSet AsDataSet(this IExcelDataReader reader) {
            DataSet ds = new DataSet();
            do {
                DataTable table = new DataTable(reader.Name);
                while (reader.Read()) {
                    while (table.Columns.Count < reader.FieldCount) {
                        table.Columns.Add("Column" + table.Columns.Count, typeof(object));
                    }
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++) values[i] = reader.GetValue(i);
                    table.Rows.Add(values);
                }
                ds.Tables.Add(table);
            } while (reader.NextResult());
            return ds;
        }
    }
}
