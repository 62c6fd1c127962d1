using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EasyDataEngine.SqlServer;
using Xunit;

namespace EasyDataEngine.Tests
{
    /// <summary>
    /// Runs against stubs/sqlserver.py on 127.0.0.1:1433, through App.config's "connStr".
    /// </summary>
    public class EasyDataEngineTests
    {
        private const CommandType Text = CommandType.Text;
        private const CommandType Procedure = CommandType.StoredProcedure;
        private readonly SQLHelper helper = new SQLHelper();

        static EasyDataEngineTests()
        {
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", typeof(EasyDataEngineTests).Assembly.Location + ".config");
        }

        private static SqlParameter[] Paras(string name, object value)
        {
            return new SqlParameter[] { new SqlParameter(name, value) };
        }

        [Fact]
        public void GetConnFallsBackToConfigAndKeepsIt()
        {
            this.helper.ConnectionString = "";
            Assert.Equal(1, this.helper.ExecuteQuery("SELECT 1 AS one", Text).Rows[0]["one"]);
            Assert.Equal(ConfigurationManager.ConnectionStrings["connStr"].ConnectionString, this.helper.ConnectionString);
        }

        [Fact]
        public void ExecuteNonQueryReturnsRowsAffected()
        {
            Assert.Equal(-1, this.helper.ExecuteNonQuery("CREATE TABLE cmd_items (name nvarchar(50), qty int)", Text));
            Assert.Equal(2, this.helper.ExecuteNonQuery("INSERT INTO cmd_items VALUES ('a', 1), ('b', 2)", Text));
            Assert.Equal(1, this.helper.ExecuteNonQuery("INSERT INTO cmd_items VALUES (@name, 3)", Text, Paras("@name", "c")));
            this.helper.ExecuteNonQuery("CREATE PROCEDURE cmd_remove @qty int AS DELETE FROM cmd_items WHERE qty = @qty", Text);
            this.helper.ExecuteNonQuery("CREATE PROCEDURE cmd_clear AS DELETE FROM cmd_items", Text);
            Assert.Equal(1, this.helper.ExecuteNonQuery("cmd_remove", Procedure, Paras("@qty", 3)));
            Assert.Equal(2, this.helper.ExecuteNonQuery("cmd_clear", Procedure));
        }

        [Fact]
        public void ExecuteQueryLoadsTypedRows()
        {
            this.helper.ExecuteNonQuery("CREATE TABLE query_items (name nvarchar(50), qty bigint, price float)", Text);
            this.helper.ExecuteNonQuery("INSERT INTO query_items VALUES ('a', 1, 1.5), ('b', 5000000000, NULL)", Text);
            this.helper.ExecuteNonQuery("CREATE PROCEDURE query_all AS SELECT * FROM query_items ORDER BY qty", Text);
            this.helper.ExecuteNonQuery("CREATE PROCEDURE query_above @qty int AS SELECT name FROM query_items WHERE qty > @qty", Text);
            DataTable all = this.helper.ExecuteQuery("query_all", Procedure);
            Assert.Equal(new object[] { "b", 5000000000L, DBNull.Value }, all.Rows[1].ItemArray);
            Assert.Equal("b", this.helper.ExecuteQuery("query_above", Procedure, Paras("@qty", 1)).Rows[0]["name"]);
        }

        [Fact]
        public void FailingCommandsGiveBackTheirPooledConnections()
        {
            // App.config's connStr sets Max Pool Size=5.
            for (int i = 0; i < 6; i++)
            {
                SqlParameter[] paras = Paras("@v", i);
                SqlException e = Assert.Throws<SqlException>(() => this.helper.ExecuteNonQuery("INSERT INTO pool_missing VALUES (@v)", Text, paras));
                Assert.Contains("no such table", e.Message);
                Assert.Throws<ArgumentException>(() => this.helper.ExecuteQuery("SELECT @v", Text, paras));
                Assert.Throws<InvalidOperationException>(() => this.helper.ExecuteQuery("", Text));
            }
            Assert.Equal(-1, this.helper.ExecuteNonQuery("CREATE TABLE pool_items (v int)", Text, new SqlParameter[0]));
        }

        [Fact]
        public void ReadsTablesAndColumnsInOrder()
        {
            this.helper.ExecuteNonQuery("CREATE TABLE meta_people (id int, name nvarchar(50), born datetime)", Text);
            SqlServerTableMetadata metadata = new SqlServerTableMetadata();
            metadata.ConnectString = ConfigurationManager.ConnectionStrings["connStr"].ConnectionString;
            Assert.Contains("meta_people", metadata.GetTableNameList());
            Assert.Equal(new[] { "id int", "name nvarchar", "born datetime" }, metadata.GetTableColumns("meta_people").Select(c => c.Name + " " + c.Type));
            Assert.Empty(metadata.GetTableColumns("meta_missing"));
        }

        [Fact]
        public void MapsSqlServerTypesToCSharpTypes()
        {
            Dictionary<string, string> expected = new Dictionary<string, string>
            {
                { "BIGINT", "long" }, { "int", "int" }, { "smallint", "short" }, { "tinyint", "byte" }, { "bit", "bool" },
                { "Money", "decimal" }, { "float", "double" }, { "real", "float" }, { "datetime2", "DateTime" },
                { "datetimeoffset", "DateTimeOffset" }, { "time", "TimeSpan" }, { "nvarchar", "string" },
                { "uniqueidentifier", "Guid" }, { "rowversion", "byte[]" }, { "sql_variant", "object" }
            };
            SqlServerTableMetadata metadata = new SqlServerTableMetadata();
            foreach (KeyValuePair<string, string> pair in expected)
            {
                Assert.Equal(pair.Value, metadata.GetCSharpVariableType(pair.Key));
            }
        }
    }
}
