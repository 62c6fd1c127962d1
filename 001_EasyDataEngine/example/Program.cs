using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using EasyDataEngine;
using EasyDataEngine.SqlServer;

namespace EasyDataEngine.Example
{
    /// <summary>
    /// Runs SQLHelper and SqlServerTableMetadata against the server that App.config's "connStr" names.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            // ConnectionString stays empty, so GetConn falls back to the "connStr" entry.
            SQLHelper helper = new SQLHelper();
            helper.ExecuteNonQuery("CREATE TABLE Product (Id int, Name nvarchar(50), Price float)", CommandType.Text);
            string[] names = { "Pen", "Notebook", "Lamp" };
            for (int i = 0; i < names.Length; i++)
            {
                helper.ExecuteNonQuery("INSERT INTO Product (Id, Name, Price) VALUES (@id, @name, @price)", CommandType.Text,
                    new SqlParameter[] { new SqlParameter("@id", i + 1), new SqlParameter("@name", names[i]), new SqlParameter("@price", 2.5 * (i + 1)) });
            }
            helper.ExecuteNonQuery("CREATE PROCEDURE ProductsAbove @price float AS SELECT Id, Name, Price FROM Product WHERE Price > @price", CommandType.Text);
            DataTable dt = helper.ExecuteQuery("ProductsAbove", CommandType.StoredProcedure, new SqlParameter[] { new SqlParameter("@price", 3.0) });
            Console.WriteLine("Products above 3:");
            foreach (DataRow row in dt.Rows)
            {
                Console.WriteLine("  " + string.Join(", ", row.ItemArray));
            }

            SqlServerTableMetadata metadata = new SqlServerTableMetadata();
            metadata.ConnectString = ConfigurationManager.ConnectionStrings["connStr"].ConnectionString;
            foreach (string table in metadata.GetTableNameList())
            {
                Console.WriteLine("Table " + table + ":");
                foreach (TableColumn column in metadata.GetTableColumns(table))
                {
                    Console.WriteLine("  " + column.Name + " " + column.Type + " -> " + metadata.GetCSharpVariableType(column.Type));
                }
            }
        }
    }
}
