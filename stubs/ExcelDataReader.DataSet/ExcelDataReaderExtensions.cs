// Stand-in for the ExcelDataReader.DataSet package, which is not served here: the one member src
// calls, AsDataSet(), reading every sheet into a DataTable with the reader ExcelDataReader gives.
using System.Data;

namespace ExcelDataReader
{
    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// One table per sheet, named after it; every row, the first one included, becomes a data
        /// row, and the columns are named Column0, Column1 and so on.
        /// </summary>
        public static DataSet AsDataSet(this IExcelDataReader reader)
        {
            var dataSet = new DataSet();
            do
            {
                var table = new DataTable(reader.Name);
                while (reader.Read())
                {
                    for (int i = table.Columns.Count; i < reader.FieldCount; i++)
                    {
                        table.Columns.Add("Column" + i, typeof(object));
                    }
                    var values = new object[table.Columns.Count];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        values[i] = reader.GetValue(i) ?? System.DBNull.Value;
                    }
                    table.Rows.Add(values);
                }
                dataSet.Tables.Add(table);
            } while (reader.NextResult());
            return dataSet;
        }
    }
}
