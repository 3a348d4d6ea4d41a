/*
 * Runs SQL and stored procedures against SQL Server through one SqlConnection per thread, which
 * the Connection property opens on first use or reopens when found closed or broken. Query methods
 * fill a DataSet, return an open reader or return a scalar, and the ExecCommand overloads run
 * statements. Commands built without a connection go through ExecCommand(SqlCommand), which
 * attaches the thread's connection. Stored procedures take parameters either as a name|value
 * string or as a parameter array. The table methods pass each DataRow to private row methods that
 * generate Delete, Update or Insert text from column names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Configuration;
using System.Web;

namespace GALDAVO
{
    /// <summary>
    /// 对SQLServer进行的操作
    /// </summary>
    public class SQLHelper
    {
        /// <summary>
        /// One connection for each thread, so that concurrent requests never share one; it is
        /// opened on first use and reopened if closed or broken.
        /// </summary>
        [ThreadStatic]
        private static SqlConnection connection;

        public SQLHelper()
        {
        }
        /// <summary>
        /// 建立连接数据库器
        /// </summary>
        public static SqlConnection Connection
        {
            get
            {
                // Reads the SqlConnString entry on every access, even when the connection already
                // exists; a missing entry makes ConnectionStrings return null, and this line then
                // throws a NullReferenceException.
                string strcon = System.Configuration.ConfigurationManager.ConnectionStrings["SqlConnString"].ConnectionString;

                // On first use by this thread the connection is created and opened here, before
                // being returned.
                if (connection == null)
                {
                    connection = new SqlConnection(strcon);
                    connection.Open();
                }
                else if (connection.State == System.Data.ConnectionState.Closed)
                {
                    connection.Open();
                }
                else if (connection.State == ConnectionState.Broken)
                {
                    // A Broken connection is closed before being opened again; open states such as
                    // Open or Executing are returned unchanged.
                    connection.Close();
                    connection.Open();
                }
                return connection;
            }
        }

        /// <summary>
        /// 返回DataSet 数据集
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>DataSet 数据集</returns>
        public static DataSet GetDataSet(string sql)
        {
            // Fill leaves a connection it found open still open, so the thread's connection stays
            // ready for the next call; each result set becomes its own table.
            SqlDataAdapter adapter = new SqlDataAdapter(sql, Connection);
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            return ds;
        }
        /// <summary>
        /// 返回带参带参数的DataSet数据集
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="values">参数</param>
        /// <returns>DataSet 数据集</returns>
        public static DataSet GetDataSet(string sql, params SqlParameter[] values)
        {
            SqlCommand command = new SqlCommand(sql, Connection);
            // SqlClient binds parameters by name, so the order of values does not matter, but each
            // name must match a placeholder in sql. A SqlParameter already held by another
            // command's collection throws when added.
            command.Parameters.AddRange(values);
            SqlDataAdapter adapter = new SqlDataAdapter(command);
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            return ds;
        }

        /// <summary>
        /// 返回SqlDataReader读取器
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>SqlDataReader 读取器</returns>
        public static SqlDataReader GetDataReader(string sql)
        { 
            SqlCommand command = new SqlCommand(sql, Connection);
            try
            {
                // CloseConnection closes this thread's connection when the caller closes this reader,
                // and the next Connection access reopens it.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException e)
            {
                throw e;
            }
            finally
            {
            }
        }
        /// <summary>
        /// 返回带参数SqlDataReader读取器
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="values">参数生成器</param>
        /// <returns>SqlDataReader 读取器</returns>
        public static SqlDataReader GetDataReader(string sql, params SqlParameter[] values)
        {
            SqlCommand command = new SqlCommand(sql, Connection);
            try
            {
                // Parameters are attached before the reader opens; if ExecuteReader throws, the
                // thread's connection stays open for the next call.
                command.Parameters.AddRange(values);
                // Without CloseConnection this thread's connection stays open after the reader is
                // closed; the caller must close the reader before other commands use the
                // connection.
                return command.ExecuteReader();
            }
            catch (SqlException e)
            {
                throw e;
            }
            finally
            {

            }
        }
          

        /// <summary>
        /// 执行带好传个SQLCommand语句
        /// </summary>
        /// <param name="sqlcom">SQLCommand对象</param>
        /// <returns></returns>
        public static int ExecCommand(SqlCommand sqlcom)
        {
            // Commands built elsewhere are always bound to this thread's connection here, overwriting
            // any connection already set.
            sqlcom.Connection = Connection;
            try
            {
                // Returns the rows affected, or -1 for statements that report no count, such as
                // DDL or batches under SET NOCOUNT ON.
                return sqlcom.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>影响行数</returns>
        public static int ExecCommand(string sql)
        {
            // Only one trailing comma is removed: "update t set a=1," becomes "update t set a=1".
            if (sql.EndsWith(","))
                sql = sql.Substring(0, sql.Length - 1);
            // The command is built without a connection; ExecCommand(SqlCommand) binds the
            // thread's connection before running it.
            SqlCommand sqlcom = new SqlCommand(sql);
            return ExecCommand(sqlcom);
        }



        public static int ExecCommand(string sql, params SqlParameter[] values)
        {
            // Runs directly on the thread's connection, with no trailing-comma trimming.
            SqlCommand command = new SqlCommand(sql, Connection);
            command.Parameters.AddRange(values);
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// 执行查询，并返回查询所返回的结果集中第一行的第一列。忽略其他列或行。
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns></returns>
        public static object ExecuteScalar(string sql)
        {
            SqlCommand command = new SqlCommand(sql, Connection);
            try
            {
                // Returns null when no row comes back and DBNull.Value when the first column of
                // the first row is NULL.
                return command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }

        /// <summary>
        /// 执行带参数查询，并返回查询所返回的结果集中第一行的第一列。忽略其他列或行。
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="values">参数生成器</param>
        /// <returns></returns>
        public static object ExecuteScalar(string sql, params SqlParameter[] values)
        {
            SqlCommand command = new SqlCommand(sql, Connection);
            try
            {
                command.Parameters.AddRange(values);
                return command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }

        #region 调用存储过程
        /// <summary>
        /// 存储过程
        /// </summary>
        /// <param name="SPName">存储过程名称</param>
        /// <param name="SPPara">存储过程参数以|和,分开例如: @id|"1",@name|"张三"</param>
        /// <returns></returns>
        public static DataSet ExecSPDataSet(string SPName, string SPPara)
        {
            // SPName is the procedure name, run as CommandType.StoredProcedure on the thread's
            // connection.
            SqlCommand sqlCmd = new SqlCommand(SPName, Connection);
            sqlCmd.CommandType = CommandType.StoredProcedure;
            // SPPara is split on ',' into items and each item on '|' into a name and a value:
            // "@id|1,@name|abc" adds @id = "1" and @name = "abc". Quotes are kept as part of the
            // value. An item without '|', including an empty SPPara, throws
            // IndexOutOfRangeException, and a value containing ',' or '|' is split apart.
            string[] spParas = SPPara.Split(',');
            foreach (string spItem in spParas)
            {
                string[] splits = spItem.Split('|');
                // AddWithValue infers the parameter type from the value, so each value here is
                // sent as a string for SQL Server to convert to the procedure's declared type.
                sqlCmd.Parameters.AddWithValue(splits[0], splits[1]);
            }

            SqlDataAdapter adapter = new SqlDataAdapter(sqlCmd);
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            return ds;
        }
        /// <summary>
        /// 存储过程
        /// </summary>
        /// <param name="SPName">存储过程名称</param>
        /// <param name="SPPara">存储过程参数以|和,分开例如: @id|"1",@name|"张三"</param>
        /// <returns></returns>
        public static SqlDataReader ExecSPDataReader(string SPName, string SPPara)
        {
            SqlCommand sqlCmd = new SqlCommand(SPName, Connection);
            sqlCmd.CommandType = CommandType.StoredProcedure;
            string[] spParas = SPPara.Split(',');
            foreach (string spItem in spParas)
            {
                string[] splits = spItem.Split('|');
                // Uses the same name|value parsing as ExecSPDataSet(string, string).
                sqlCmd.Parameters.AddWithValue(splits[0], splits[1]);
            }
            try
            {
                // This thread's connection closes when this reader is closed.
                return sqlCmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }
        /// <summary>
        /// 执行带参数存储过程
        /// </summary>
        /// <param name="SPName">存储过程名称</param>
        /// <param name="SPPara">存储过程参数以|和,分开例如: @id|"1",@name|"张三"</param>
        /// <returns></returns>
        public static int ExecSPCommand(string SPName, string SPPara)
        {
            SqlCommand sqlCmd = new SqlCommand(SPName, Connection);
            sqlCmd.CommandType = CommandType.StoredProcedure;
            string[] spParas = SPPara.Split(',');
            foreach (string spItem in spParas)
            {
                string[] splits = spItem.Split('|');
                sqlCmd.Parameters.AddWithValue(splits[0], splits[1]);
            }
            try
            {
                // Returns the rows affected by the procedure, or -1 when it reports none, for
                // example under SET NOCOUNT ON.
                return sqlCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }
        /// <summary>
        /// 存储过程
        /// </summary>
        /// <param name="sql">存储过程名称</param>
        /// <param name="paramers">存储过程参数</param>
        /// <returns></returns>
        public static int ExecSPCommand(string sql, System.Data.IDataParameter[] paramers)
        {
            SqlCommand cmd = new SqlCommand(sql, Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            // SqlParameterCollection.Add(object) accepts only SqlParameter instances, so other
            // IDataParameter types throw InvalidCastException; a parameter already in another
            // command's collection throws ArgumentException.
            foreach (IDataParameter p in paramers)
            {
                cmd.Parameters.Add(p);
            }
            try
            {
                return cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }

        /// <summary>
        /// 存储过程 
        /// </summary>
        /// <param name="sql">存储过程名称</param>
        /// <param name="paramers">存储过程参数</param>
        /// <returns></returns>
        public static DataSet ExecSPDataSet(string sql, System.Data.IDataParameter[] paramers)
        {
            SqlCommand cmd = new SqlCommand(sql, Connection);
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (IDataParameter p in paramers)
            {
                cmd.Parameters.Add(p);
            }
            // The adapter uses cmd as its SelectCommand, and Fill creates one table for each
            // result set the procedure produces.
            SqlDataAdapter sda = new SqlDataAdapter();
            sda.SelectCommand = cmd;
            DataSet ds = new DataSet();
            sda.Fill(ds);
            return ds;
        }
        #endregion



        /// <summary>
        /// Maps a .NET column type to a DbType; types not listed fall back to String. Double and
        /// float map to Decimal here.
        /// </summary>
        private static DbType GetDbType(System.Type type)
        {
            DbType dbType = DbType.String;
            if (type.Equals(typeof(Int32)) || type.IsEnum)
                dbType = DbType.Int32;
            else if (type.Equals(typeof(Int64)))
                dbType = DbType.Int64;
            else if (type.Equals(typeof(double)) || type.Equals(typeof(float)))
                dbType = DbType.Decimal;
            else if (type.Equals(typeof(DateTime)))
                dbType = DbType.DateTime;
            else if (type.Equals(typeof(bool)))
                dbType = DbType.Boolean;
            else if (type.Equals(typeof(String)))
                dbType = DbType.String;
            else if (type.Equals(typeof(decimal)))
                dbType = DbType.Decimal;
            else if (type.Equals(typeof(byte[])))
                dbType = DbType.Binary;
            else if (type.Equals(typeof(Guid)))
                dbType = DbType.Guid;
            return dbType;
        }

        /// <summary>
        /// 根据数据表更新执行SQL语句
        /// </summary>
        /// <param name="dt">数据表名称</param>
        /// <param name="KeyName">主键字段</param>
        public static void UpdateTable(DataTable dt, string TableName, string KeyName)
        { 
            // TableName is used as given, without brackets, and UpdateRow handles each row
            // according to its RowState.
            foreach (DataRow dr in dt.Rows)
            {
                UpdateRow(dr, TableName, KeyName);
            }
        }

        /// <summary>
        /// 根据数据表添加执行SQL语句(默认表名+ID是主键 )
        /// </summary>
        /// <param name="dt">数据表名称</param>
        public static void InsertTable(DataTable dt)
        { 
            // Brackets the DataTable's name and takes the table name plus "ID" as the key, so a
            // table named News inserts into [News] and leaves out NewsID.
            string TableName = "[" + dt.TableName + "]";
            string ID = dt.TableName + "ID";
            foreach (DataRow dr in dt.Rows)
            {
                InsertRow(dr, TableName, ID);
            }
        }

        public static void InsertTable(DataTable dt, string KeyName)
        {
            // Works like InsertTable(DataTable), except that the caller names the key column left
            // out of each Insert.
            string TableName = "[" + dt.TableName + "]";
            foreach (DataRow dr in dt.Rows)
            {
                InsertRow(dr, TableName, KeyName);
            }
        }
        /// <summary>
        /// 根据数据表删除执行SQL语句
        /// </summary>
        /// <param name="dt">数据表名称</param>
        /// <param name="KeyName">主键字段</param>
        public static void DeleteTable(DataTable dt, string KeyName)
        {
            // Deletes every row by its key, whatever its RowState.
            string TableName = "[" + dt.TableName + "]";
            foreach (DataRow dr in dt.Rows)
            {
                DeleteRow(dr, TableName, KeyName);
            }
        }

        #region 行级操作
        /// <summary>
        /// Deleted rows go to DeleteRow and Added rows to InsertRow, while Modified and Unchanged
        /// rows both go to ModifyRow, so unchanged rows are written back as well.
        /// </summary>
        private static void UpdateRow(DataRow dr, string TableName, string KeyName)
        {
            // A Deleted row is read through its original version, since its current one is gone.
            if (dr[KeyName, dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current] == DBNull.Value)
            {
                // A DBNull key ends the walk here, and rows handled before it have already been
                // sent to the database.
                throw new Exception(KeyName + "的值不能为空");
            }

            if (dr.RowState == DataRowState.Deleted)
            {
                DeleteRow(dr, TableName, KeyName);
            }
            else if (dr.RowState == DataRowState.Modified)
            {
                ModifyRow(dr, TableName, KeyName);
            }
            else if (dr.RowState == DataRowState.Added)
            {
                InsertRow(dr, TableName, KeyName);
            }
            else if (dr.RowState == DataRowState.Unchanged)
            {
                ModifyRow(dr, TableName, KeyName);
            }
        }
        /// <summary>
        /// 从数据库删除
        /// </summary>
        /// <param name="dr"></param>
        private static void DeleteRow(DataRow dr, string TableName, string KeyName)
        {
            // With [News] and NewsID the text becomes "Delete [News] where NewsID =@NewsID".
            string strSQL = @"Delete {0} where {1} =@{1}";
            DataTable dt = dr.Table;
            strSQL = string.Format(strSQL, TableName, KeyName);
            SqlCommand command = new SqlCommand(strSQL);
            System.Data.IDataParameter p = new SqlParameter();
            p.ParameterName = "@" + KeyName;
            p.DbType = GetDbType(dt.Columns[KeyName].DataType);
            // A Deleted row keeps its key only in the Original version, so that version is read
            // for it.
            p.Value = dr[KeyName, dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current];
            command.Parameters.Add(p);
            ExecCommand(command);
        }

        /// <summary>
        /// 更新到数据库
        /// </summary>
        /// <param name="dr"></param>
        private static void ModifyRow(DataRow dr, string TableName, string KeyName)
        {
            // With columns NewsID, Title and Body and key NewsID, the text becomes "Update [News]
            // set Title= @Title,Body= @Body  Where NewsID=@NewsID". Every non-key column is
            // written, whether it changed or not.
            string strSQL = @"Update {0} set {1} {2}";
            string strEditColum = @"{0}= @{0}";
            string strWhere = " Where {0}=@{0}";
            StringBuilder sbColum = new StringBuilder();
            SqlCommand command = new SqlCommand();
            DataTable dt = dr.Table;
            for (int col = 0; col < dr.Table.Columns.Count; col++)
            {
                System.Data.IDataParameter p = new SqlParameter();
                p.ParameterName = "@" + dt.Columns[col].ColumnName;
                p.DbType = GetDbType(dt.Columns[col].DataType);
                p.Value = dr[col];
                // Every column, the key included, gets a parameter in column order. SqlClient
                // matches parameters by name, so the key need not come last.
                command.Parameters.Add(p);
                if (dt.Columns[col].ColumnName == KeyName)
                {
                    // The WHERE text is filled only when a column matches KeyName.
                    strWhere = string.Format(strWhere, KeyName);
                }
                else
                {
                    sbColum.Append(string.Format(strEditColum, dt.Columns[col].ColumnName));
                    sbColum.Append(",");
                }
            }
            string strcolum = sbColum.ToString();
            // Removes the trailing comma. If the key is the table's only column, nothing is left
            // to trim and Substring throws.
            strcolum = strcolum.Substring(0, strcolum.Length - 1);
            string SQL = string.Format(strSQL, TableName, strcolum, strWhere);
            command.CommandText = SQL;
            try
            {
                ExecCommand(command);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 插入数据库
        /// </summary>
        /// <param name="dr"></param>
        private static void InsertRow(DataRow dr, string TableName, string KeyName)
        {
            // With columns NewsID, Title and Body and key NewsID, the text becomes "Insert into
            // [News](Title,Body) values(@Title,@Body)".
            string strSQL = @"Insert into {0}({1}) values({2})";
            SqlCommand command = new SqlCommand();
            DataTable dt = dr.Table;
            StringBuilder sbParamNames = new StringBuilder();
            StringBuilder sbColumNames = new StringBuilder();
            for (int col = 0; col < dr.Table.Columns.Count; col++)
            {
                // The key column is skipped, so the Insert supplies no value for it.
                if (dt.Columns[col].ColumnName == KeyName)
                {
                }
                else
                {
                    System.Data.IDataParameter p = new SqlParameter();
                    p.ParameterName = "@" + dt.Columns[col].ColumnName;
                    p.DbType = GetDbType(dt.Columns[col].DataType);
                    p.Value = dr[col];
                    // Each non-key column adds one parameter, one column name and one placeholder,
                    // so the two lists stay the same length.
                    command.Parameters.Add(p);
                    sbColumNames.Append(dt.Columns[col].ColumnName);
                    sbParamNames.Append("@" + dt.Columns[col].ColumnName);
                    sbColumNames.Append(",");
                    sbParamNames.Append(",");
                }
            }
            string strColumNames = sbColumNames.ToString();
            // Both lists end in one comma, which is removed here; a table with only the key column
            // leaves them empty, and Substring then throws.
            strColumNames = strColumNames.Substring(0, strColumNames.Length - 1);
            string strParamNames = sbParamNames.ToString();
            strParamNames = strParamNames.Substring(0, strParamNames.Length - 1);
            string SQL = string.Format(strSQL, TableName, strColumNames, strParamNames);
            command.CommandText = SQL;
            try
            {
                ExecCommand(command);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
