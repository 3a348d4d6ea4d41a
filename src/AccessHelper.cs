/*
 * Runs SQL against an Access database through OleDb, using one connection per thread that the
 * Connection property opens on first use or reopens when it is found closed or broken. The query
 * methods return a filled DataSet, an open reader or a scalar, and the ExecCommand overloads run
 * statements. Commands built without a connection go through ExecCommand(OleDbCommand), which
 * attaches the thread's connection. The table methods hand each DataRow to private row methods
 * that build Delete, Update or Insert text from column names, with each value bound as a parameter
 * typed by GetDbType.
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
    /// 对access进行的操作
    /// </summary>
    public class AccessHelper
    {
        /// <summary>
        /// One OleDb connection for each thread, so that concurrent requests never share one; it is
        /// opened on first use and reopened if closed or broken.
        /// </summary>
        [ThreadStatic]
        private static OleDbConnection connection;
        public AccessHelper()
        { 
        }
        /// <summary>
        /// Rebuilds the connection string on every access, even when the connection already exists.
        /// The string is the configured AccessString text with the server path of the AccessPath
        /// setting appended directly, so the configured text must end where a file path completes
        /// it. MapPath needs HttpContext.Current, so this throws when called outside a request.
        /// </summary>
        public static OleDbConnection Connection
        {
            get
            {
                string strcon = System.Configuration.ConfigurationManager.ConnectionStrings["AccessString"].ConnectionString 
                       + HttpContext.Current.Server.MapPath(System.Configuration.ConfigurationManager.AppSettings["AccessPath"]);

                // On first use by this thread the connection is created and opened here, so
                // callers receive an opened connection.
                if (connection == null)
                {
                    connection = new OleDbConnection(strcon);
                    connection.Open();
                }
                else if (connection.State == System.Data.ConnectionState.Closed)
                {
                    connection.Open();
                }
                else if (connection.State == ConnectionState.Broken)
                {
                    // A Broken connection is closed first and then opened again; states other than
                    // Closed and Broken, such as Open, return the connection unchanged.
                    connection.Close();
                    connection.Open();
                }
                return connection;
            }
        }

        #region 根据条件返回DataSet数据集
        /// <summary>
        /// 返回DataSet 数据集
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>DataSet 数据集</returns>
        public static DataSet GetDataSet(string sql)
        {
            // The adapter is given an already open connection, and a data adapter leaves a
            // connection it found open still open after Fill, so the thread's connection stays
            // ready for later calls.
            OleDbDataAdapter adapter = new OleDbDataAdapter(sql, Connection);
            DataSet ds = new DataSet();
            // Each result set returned by the SQL becomes one table in the DataSet, named Table,
            // Table1 and so on.
            adapter.Fill(ds);
            return ds;
        }
        /// <summary>
        /// 返回带参带参数的DataSet数据集
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="values">参数</param>
        /// <returns>DataSet 数据集</returns>
        public static DataSet GetDataSet(string sql, params OleDbParameter[] values)
        {
            OleDbCommand command = new OleDbCommand(sql, Connection);
            // OleDb binds parameters to placeholders by position, not by name, so the values must
            // come in the order the SQL uses them; an empty params array adds nothing.
            command.Parameters.AddRange(values);
            OleDbDataAdapter adapter = new OleDbDataAdapter(command);
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            return ds;
        }
        #endregion

        #region 根据条件返回OleDbDataReader数据集读取器
        /// <summary>
        /// 返回OleDbDataReader读取器
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>OleDbDataReader 读取器</returns>
        public static OleDbDataReader GetDataReader(string sql)
        {
            OleDbCommand command = new OleDbCommand(sql, Connection);
            try
            {
                // CloseConnection closes this thread's connection when the caller closes this reader.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (OleDbException e)
            {
                throw e;
            }
            finally
            {
                
            }
        }
        /// <summary>
        /// 返回带参数OleDbDataReader读取器
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="values">参数生成器</param>
        /// <returns>OleDbDataReader 读取器</returns>
        public static OleDbDataReader GetDataReader(string sql, params OleDbParameter[] values)
        {
            OleDbCommand command = new OleDbCommand(sql, Connection);
            try
            {
                // The same positional rule applies here: the order of the values array must match
                // the order of the placeholders in sql.
                command.Parameters.AddRange(values);
                // This thread's connection stays open after this reader closes, and it must be closed
                // before other commands use the connection.
                return command.ExecuteReader();
            }
            catch (OleDbException e)
            {
                throw e;
            }
            finally
            {
                
            }
        }
        #endregion

        #region 带参数SQLCommand操作
        /// <summary>
        /// 执行带好传个SQLCommand语句
        /// </summary>
        /// <param name="olecom">SQLCommand对象</param>
        /// <returns></returns>
        public static int ExecCommand(OleDbCommand olecom) {
            // This thread's connection is always assigned, replacing any connection the caller set.
            olecom.Connection = Connection;
            try
            {
                // Returns the affected row count reported by the provider; any exception is passed
                // on to the caller.
                return olecom.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }
        #endregion

        #region 不带参数执行SQL
        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>影响行数</returns>
        public static int ExecCommand(string sql)
        {
            // Only one trailing comma is dropped, so text built by appending "a=1," after each
            // column can be passed as is: "update t set a=1,b=2," becomes "update t set a=1,b=2".
            if (sql.EndsWith(","))
                sql = sql.Substring(0, sql.Length - 1);
            // The command has no connection yet; ExecCommand(OleDbCommand) attaches this thread's
            // connection before running it.
            OleDbCommand olecom = new OleDbCommand(sql);
            return ExecCommand(olecom);
        }
        #endregion

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="values">参数生成器</param>
        /// <returns>影响行数</returns>
        public static int ExecCommand(string sql, params OleDbParameter[] values)
        {
            // Unlike the single-argument overload, this one removes no trailing comma and runs the
            // command directly instead of through ExecCommand(OleDbCommand).
            OleDbCommand command = new OleDbCommand(sql, Connection);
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
            OleDbCommand command = new OleDbCommand(sql, Connection);
            try
            {
                // ExecuteScalar yields null when the query returns no rows and DBNull.Value when
                // the first column of the first row is null, so callers must check both before
                // converting.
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
        public static object ExecuteScalar(string sql, params OleDbParameter[] values)
        {
            OleDbCommand command = new OleDbCommand(sql, Connection);
            try
            {
                command.Parameters.AddRange(values);
                // Parameters are bound by position, as in GetDataSet; the same null and DBNull
                // results apply.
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
        /// 获取 DbType 类型
        /// </summary>
        private static DbType GetDbType(System.Type type)
        {
            // Types not matched below keep this String default, so a short or byte column is sent
            // as String. Enums map to Int32, and double and float map to Decimal.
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
            // TableName is used exactly as passed, without the square brackets that the Insert and
            // Delete table methods add. UpdateRow routes each row by its RowState.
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
            // Wraps the table name in brackets and assumes the key is the table name plus "ID". A
            // table named News gives [News] and NewsID, and that column is left out of every
            // Insert.
            string TableName = "[" + dt.TableName + "]";
            string ID = dt.TableName + "ID";
            foreach (DataRow dr in dt.Rows)
            {
                InsertRow(dr, TableName, ID);
            }
        }

        public static void InsertTable(DataTable dt, string KeyName)
        {
            // Works like InsertTable(DataTable), except that the caller names the key column that
            // is left out of each Insert.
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
            // Deletes every row by its key, whatever its RowState; DeleteRow reads rows marked
            // Deleted through their original values.
            string TableName = "[" + dt.TableName + "]";
            foreach (DataRow dr in dt.Rows)
            {
                DeleteRow(dr, TableName, KeyName);
            }
        }

        #region 行级操作
        /// <summary>
        /// Deleted rows go to DeleteRow and Added rows to InsertRow, while both Modified and
        /// Unchanged rows go to ModifyRow, so unchanged rows are written back as well.
        /// </summary>
        private static void UpdateRow(DataRow dr, string TableName, string KeyName)
        {
            // A Deleted row is read through its original version, since its current one is gone.
            if (dr[KeyName, dr.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current] == DBNull.Value)
            {
                // A key holding DBNull stops the whole table walk with this exception, and rows
                // already handled stay written.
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
            // With TableName [News] and KeyName NewsID this becomes "Delete [News] where NewsID
            // =@NewsID"; the same name serves as both the column and the parameter.
            string strSQL = @"Delete {0} where {1} =@{1}";
            DataTable dt = dr.Table;
            strSQL = string.Format(strSQL, TableName, KeyName);
            OleDbCommand command = new OleDbCommand(strSQL);
            System.Data.IDataParameter p = new OleDbParameter();
            p.ParameterName = "@" + KeyName;
            // The parameter type follows the key column's DataType through GetDbType.
            p.DbType = GetDbType(dt.Columns[KeyName].DataType);
            // A Deleted row has no current version, so its key is read from the original one;
            // other rows use the current key.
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
            OleDbCommand command = new OleDbCommand();
            DataTable dt = dr.Table;
            // OleDb binds by position and the key stands last, in the WHERE clause, so the key's
            // parameter is added after the others.
            System.Data.IDataParameter pKey = null;
            for (int col = 0; col < dr.Table.Columns.Count; col++)
            {
                System.Data.IDataParameter p = new OleDbParameter();
                p.ParameterName = "@" + dt.Columns[col].ColumnName;
                p.DbType = GetDbType(dt.Columns[col].DataType);
                // dr[col] reads the current version. Deleted rows never reach this point, because
                // UpdateRow sends them to DeleteRow.
                p.Value = dr[col];
                if (dt.Columns[col].ColumnName == KeyName)
                {
                    strWhere = string.Format(strWhere, KeyName);
                    pKey = p;
                }
                else
                {
                    command.Parameters.Add(p);
                    sbColum.Append(string.Format(strEditColum, dt.Columns[col].ColumnName));
                    sbColum.Append(",");
                }
            }
            command.Parameters.Add(pKey);
            string strcolum = sbColum.ToString();
            // Drops the trailing comma left by the loop. At least one non-key column is needed,
            // because with none Substring gets length -1 and throws.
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
            // [News](Title,Body) values(@Title,@Body)", so the key column gets no value here.
            string strSQL = @"Insert into {0}({1}) values({2})";
            OleDbCommand command = new OleDbCommand();
            DataTable dt = dr.Table;
            StringBuilder sbParamNames = new StringBuilder();
            StringBuilder sbColumNames = new StringBuilder();
            for (int col = 0; col < dr.Table.Columns.Count; col++)
            {
                if (dt.Columns[col].ColumnName == KeyName)
                {
                }
                else
                {
                    System.Data.IDataParameter p = new OleDbParameter();
                    p.ParameterName = "@" + dt.Columns[col].ColumnName;
                    p.DbType = GetDbType(dt.Columns[col].DataType);
                    p.Value = dr[col];
                    // Parameters are added in the same column order in which their placeholders
                    // are written, which keeps OleDb's positional binding aligned.
                    command.Parameters.Add(p);
                    sbColumNames.Append(dt.Columns[col].ColumnName);
                    sbParamNames.Append("@" + dt.Columns[col].ColumnName);
                    sbColumNames.Append(",");
                    sbParamNames.Append(",");
                }
            }
            string strColumNames = sbColumNames.ToString();
            // Both lists end in one comma, which is removed here. If the key is the table's only
            // column, both lists are empty and Substring throws.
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
