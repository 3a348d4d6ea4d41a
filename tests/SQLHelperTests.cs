/*
 * Exercises SQLHelper over SqlClient, so every statement here is written in the SQL that SQLite
 * accepts: DROP TABLE IF EXISTS, multi-row VALUES, INTEGER PRIMARY KEY. All tests share one
 * database, and each test creates its own table through NewTable. Expected values follow SQLite's
 * types as the server reports them, so counts and bare integer expressions come back as long.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using Xunit;

namespace GALDAVO.Tests
{
    /// <summary>
    /// SQLHelper through SqlClient against the SQL Server stand-in of stubs/sqlserver, which .ci/run
    /// starts on 127.0.0.1:14330 (SqlConnString in app.config).
    /// </summary>
    public class SQLHelperTests
    {
        /// <summary>
        /// Recreates the table with the rows a/1, b/2 and c/3. Its INTEGER PRIMARY KEY column
        /// numbers them 1 to 3 by itself, and the expected strings below rely on those ids.
        /// </summary>
        private static void NewTable(string name)
        {
            SQLHelper.ExecCommand("DROP TABLE IF EXISTS [" + name + "]");
            SQLHelper.ExecCommand("CREATE TABLE [" + name + "] ([" + name + "ID] INTEGER PRIMARY KEY, [Name] NVARCHAR(50), [Qty] INT)");
            SQLHelper.ExecCommand("INSERT INTO [" + name + "] ([Name], [Qty]) VALUES ('a', 1), ('b', 2), ('c', 3)");
        }

        /// <summary>
        /// Flattens the first table into "id:name:qty" rows joined by commas. A null value prints
        /// as an empty field, as in "20:f:".
        /// </summary>
        private static string Rows(string sql)
        {
            return string.Join(",", SQLHelper.GetDataSet(sql).Tables[0].Rows.Cast<DataRow>().Select(r => string.Join(":", r.ItemArray)));
        }

        [Fact]
        public void Connection_IsPerThreadAndReopensAfterAReaderClosedIt()
        {
            // Expects a reader, once disposed, to leave the shared connection closed, and the next
            // read of Connection to reopen that same object.
            SqlConnection first = SQLHelper.Connection;
            using (SqlDataReader reader = SQLHelper.GetDataReader("select 1"))
                Assert.True(reader.Read());
            Assert.Equal(ConnectionState.Closed, first.State);
            Assert.Same(first, SQLHelper.Connection);
            Assert.Equal(ConnectionState.Open, first.State);

            object other = null;
            // While this thread holds a reader open, another thread runs a query, and the test
            // expects 2 rather than an error, so each thread must get its own connection. Any
            // exception is stored in other so that it shows in the assertion instead of being lost
            // on the thread.
            using (SqlDataReader open = SQLHelper.GetDataReader("select @a", new SqlParameter("@a", 1)))
            {
                Thread request = new Thread(() => { try { other = SQLHelper.ExecuteScalar("select 2"); } catch (Exception e) { other = e; } });
                request.Start();
                request.Join();
            }
            Assert.Equal(2L, other);
        }

        [Fact]
        public void GetDataSet_PlainAndWithParameters()
        {
            NewTable("Fruit");
            Assert.Equal("1:a:1,2:b:2,3:c:3", Rows("select * from [Fruit]"));
            DataTable t = SQLHelper.GetDataSet("select [Name], [Qty] from [Fruit] where [Qty] > @q order by [Qty]", new SqlParameter("@q", 1)).Tables[0];
            Assert.Equal(new object[] { "b", 2 }, t.Rows[0].ItemArray);
            Assert.Equal(2, t.Rows.Count);
        }

        [Fact]
        public void GetDataReader_PlainAndWithParameters()
        {
            NewTable("Reader");
            using (SqlDataReader r = SQLHelper.GetDataReader("select [Name], [Qty] from [Reader] order by [Qty] desc"))
            {
                Assert.True(r.Read());
                Assert.Equal("c", r.GetString(0));
                Assert.Equal(3, r.GetInt32(1));
            }
            using (SqlDataReader r = SQLHelper.GetDataReader("select [Name] from [Reader] where [Name] = @n", new SqlParameter("@n", "b")))
            {
                Assert.True(r.Read());
                Assert.Equal("b", r[0]);
                Assert.False(r.Read());
            }
        }

        [Fact]
        public void ExecCommand_CommandSqlWithTrailingCommaAndParameters()
        {
            NewTable("Exec");
            Assert.Equal(1, SQLHelper.ExecCommand(new SqlCommand("update [Exec] set [Qty] = [Qty] + 10 where [Name] = 'a'")));
            // The statement ends in a comma and is still expected to run, renaming all three rows.
            Assert.Equal(3, SQLHelper.ExecCommand("update [Exec] set [Name] = 'x',"));
            // Only row a, now at Qty 11 after the first update, exceeds 5, so one row is deleted.
            Assert.Equal(1, SQLHelper.ExecCommand("delete from [Exec] where [Qty] > @q", new SqlParameter("@q", 5)));
            Assert.Equal("2:x:2,3:x:3", Rows("select * from [Exec]"));
        }

        [Fact]
        public void ExecuteScalar_PlainAndWithParameters()
        {
            NewTable("Scalar");
            Assert.Equal(3L, SQLHelper.ExecuteScalar("select count(*) from [Scalar]"));
            Assert.Equal("b", SQLHelper.ExecuteScalar("select [Name] from [Scalar] where [Qty] = @q", new SqlParameter("@q", 2)));
        }

        [Fact]
        public void StoredProcedures_WithStringAndParameterArrayForms()
        {
            NewTable("Proc");
            // The server keeps these bodies under their names and runs them with the call's
            // parameters when SQLHelper invokes the procedure.
            SQLHelper.ExecCommand("CREATE PROCEDURE [ProcByQty] @q INT AS select [Name] from [Proc] where [Qty] >= @q order by [Qty]");
            SQLHelper.ExecCommand("CREATE PROCEDURE [ProcRename] @old NVARCHAR(50), @new NVARCHAR(50) AS update [Proc] set [Name] = @new where [Name] = @old");
            // "@q|2" is one name|value pair; Qty >= 2 matches b and c.
            Assert.Equal(2, SQLHelper.ExecSPDataSet("ProcByQty", "@q|2").Tables[0].Rows.Count);
            using (SqlDataReader r = SQLHelper.ExecSPDataReader("ProcByQty", "@q|3"))
            {
                Assert.True(r.Read());
                Assert.Equal("c", r[0]);
                Assert.False(r.Read());
            }
            // Pairs are separated by commas; this renames row a to x.
            Assert.Equal(1, SQLHelper.ExecSPCommand("ProcRename", "@old|a,@new|x"));
            Assert.Equal(1, SQLHelper.ExecSPCommand("ProcRename", new IDataParameter[] { new SqlParameter("@old", "x"), new SqlParameter("@new", "y") }));
            // After the second call renamed x to y, the row with the lowest Qty is y.
            DataSet ds = SQLHelper.ExecSPDataSet("ProcByQty", new IDataParameter[] { new SqlParameter("@q", 1) });
            Assert.Equal("y", ds.Tables[0].Rows[0]["Name"]);
        }

        [Fact]
        public void SaveDataTable_UpdateInsertDelete()
        {
            NewTable("Item");
            DataTable dt = SQLHelper.GetDataSet("select * from [Item] order by [ItemID]").Tables[0];
            dt.Rows[0]["Name"] = "changed";
            dt.Rows[1].Delete();
            dt.Rows.Add(0, "d", 4);
            // The expected result shows row b deleted and row 1 renamed, while the added row gets
            // the next key, 4, instead of its own 0.
            SQLHelper.UpdateTable(dt, "[Item]", "ItemID");
            Assert.Equal("1:changed:1,3:c:3,4:d:4", Rows("select * from [Item]"));

            DataTable add = new DataTable("Item");
            add.Columns.Add("ItemID", typeof(int));
            add.Columns.Add("Name", typeof(string));
            add.Columns.Add("Qty", typeof(int));
            add.Rows.Add(0, "e", 5);
            SQLHelper.InsertTable(add);
            add.Rows[0].ItemArray = new object[] { 20, "f", 6 };
            // The expected rows show the first insert leaving out ItemID, so e gets key 5, and
            // this one leaving out Qty, so f keeps key 20 and has a null Qty.
            SQLHelper.InsertTable(add, "Qty");

            DataTable gone = SQLHelper.GetDataSet("select [ItemID] from [Item] where [Qty] = 3").Tables[0];
            gone.TableName = "Item";
            // Deletes row c, the one with Qty 3, by its ItemID. The table name set just above
            // names the target table.
            SQLHelper.DeleteTable(gone, "ItemID");
            Assert.Equal("1:changed:1,4:d:4,5:e:5,20:f:", Rows("select * from [Item]"));
        }

        [Fact]
        public void BadSql_ThrowsSqlExceptionWithSQLiteMessage()
        {
            // The server passes SQLite's message on in an error token. The scalar that follows
            // checks that the connection still works after the failure.
            SqlException e = Assert.Throws<SqlException>(() => SQLHelper.GetDataSet("select * from [NoSuchTable]"));
            Assert.Contains("no such table", e.Message);
            Assert.Equal(1L, SQLHelper.ExecuteScalar("select 1"));
        }
    }
}
