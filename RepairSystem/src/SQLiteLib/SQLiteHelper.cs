/*
 * Builds and runs SQL for simple table and row operations through one SQLiteCommand supplied by
 * the caller, who opens and closes its connection. Each method overwrites CommandText; table and
 * column names are pasted into the SQL text, while values go in as named parameters. The parameter
 * list is shared between calls. Exists, GetRowsByCount, IsContented and Delete clear it first,
 * while Select runs with whatever the caller has added, so a caller binds its parameters after any
 * clearing call and just before Select. InsertOrUpdate combines IsContented with Insert or Update.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;

namespace SQLiteLib
{
    /// <summary>
    /// 列类型
    /// </summary>
    public enum ColType
    {
        /// <summary>
        /// Only the mapping in CreateTable gives these values meaning; a value it does not list,
        /// Text included, becomes a TEXT column.
        /// </summary>
        Text = 0,
        DateTime = 1,
        Integer = 2,
        Decimal = 3,
        BLOB = 4,
    }

    /// <summary>
    /// 访问SQLITE类
    /// </summary>
    public class SQLiteHelper
    {
        /// <summary>
        /// The caller's command; each method replaces its CommandText, so any text set on it before
        /// a call is lost.
        /// </summary>
        private SQLiteCommand cmd=null;

        public SQLiteHelper(SQLiteCommand cmd)
        {
            this.cmd = cmd;
        }

        #region 表定义

        /// <summary>
        /// 创建一个数据表
        /// </summary>
        /// <param name="tableName">数据表名</param>
        /// <param name="cols">列名（主键设定为KEY）</param>
        /// <param name="types">列类型</param>
        /// <returns></returns>
        public bool CreateTable(string tableName, List<string> cols, List<ColType> types)
        {
            // An empty column list returns false without touching the database.
            if (cols.Count == 0) { return false; }

            StringBuilder colsql = new StringBuilder();

            // types is read by the same index, so it needs at least as many entries as cols, or
            // types[i] throws ArgumentOutOfRangeException.
            for (int i = 0; i < cols.Count; i++)
            {
                colsql.Append(cols[i]);
                switch (types[i])
                {
                    case ColType.Integer:
                        colsql.Append(" INTEGER");
                        break;
                    case ColType.DateTime:
                        colsql.Append(" DATETIME");
                        break;
                    case ColType.Decimal:
                        colsql.Append(" DECIMAL(9, 5)");
                        break;
                    case ColType.BLOB:
                        colsql.Append(" BLOB");
                        break;
                    default:
                        colsql.Append(" TEXT");
                        break;
                }
                if (i < cols.Count - 1)
                {
                    colsql.Append(",");
                }
            }
            // For cols [DeviceType, Size] and types [Text, Integer] this gives CREATE TABLE IF NOT
            // EXISTS T ( DeviceType TEXT,Size INTEGER ); an existing table T is left as it is even
            // if its columns differ.
            string sql = "CREATE TABLE IF NOT EXISTS " + tableName + " ( " + colsql.ToString() + " )";
            cmd.CommandText = sql;
            return cmd.ExecuteNonQuery() >= 0;
        }

        /// <summary>
        /// 指定表是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool Exists(string tableName)
        {
            // tbl_name also carries the owning table's name on its indexes and triggers, so the
            // count can be above one; any positive count means the table exists.
            string sql = "SELECT COUNT(*) FROM sqlite_master WHERE tbl_name =@tableName";
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@tableName", tableName);
            return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// 指定列是否存在
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="colName">列名</param>
        /// <returns></returns>
        public bool Exists(string tableName, string colName)
        {
            string sql = "SELECT COUNT(*) FROM pragma_table_info(@tableName) WHERE name = @colName COLLATE NOCASE";
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@tableName", tableName);
            // The column names are compared whole, so "Type" does not match "DeviceType".
            cmd.Parameters.AddWithValue("@colName", colName);
            return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
        }

        /// <summary>
        /// 删除表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool DropTable(string tableName)
        {
            // IF EXISTS lets dropping a missing table succeed without error.
            string sql = "drop table if exists " + tableName;
            cmd.CommandText = sql;
            return cmd.ExecuteNonQuery() >= 0;
        }

        #endregion
        #region 数据操作

        /// <summary>
        /// 指定条件的表的行数
        /// </summary>
        /// <param name="tablename">表名</param>
        /// <param name="columName">条件列名</param>
        /// <param name="whereValue">条件值</param>
        /// <returns></returns>
        public Int32 GetRowsByCount(string tablename, string columName, object whereValue)
        {
            string sql;

            // Every matching row is fetched into a DataSet and counted in memory; a null columName
            // counts the whole table.
            sql = "Select * from " + tablename;
            cmd.Parameters.Clear();
            if (columName != null)
            {
                sql = sql + " where " + columName + "=@whereValue";
                cmd.Parameters.AddWithValue("@whereValue", whereValue);
            }
            cmd.CommandText = sql;
            SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
            DataSet ds = new DataSet();
            da.Fill(ds, tablename);
            return ds.Tables[0].Rows.Count;
        }

        /// <summary>
        /// 查找table中包含whereName项的数据，如果whereName的值为null，则返回行数为0
        /// </summary>
        /// <param name="tablename">表名</param>
        /// <param name="whereColumName">条件列名</param>
        /// <param name="whereValue">条件值</param>
        /// <returns></returns>
        public Boolean IsContented(string tablename, string whereColumName, object whereValue)
        {
            string strSql = null;
            // Without a condition column the method returns false without querying, so it cannot
            // report whether a table has any rows at all.
            strSql = "Select * from " + tablename;
            if (whereColumName != null)
                strSql = strSql + " where " + whereColumName + "=@whereValue";
            else
                return false;
            cmd.CommandText = strSql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@whereValue", whereValue);
            SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
            DataSet ds = new DataSet();
            da.Fill(ds, tablename);
            if (ds.Tables[0].Rows.Count == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="vals">列名-值 映射</param>
        /// <returns></returns>
        public bool Insert(string tableName, Dictionary<string, object> vals)
        {
            // A null map returns false; an empty one builds an empty column list, which SQLite
            // rejects with an exception.
            if (vals == null) return false;
            
            StringBuilder cols=new StringBuilder();
            StringBuilder values=new StringBuilder();

            int i = 0;
            // Each key serves as both column name and parameter name: keys DeviceType and
            // BuildVersion into table T give Insert into T (DeviceType,BuildVersion) Values
            // (@DeviceType,@BuildVersion).
            foreach (var val in vals)
            {
                cols.Append(val.Key);
                values.Append("@"+val.Key);
                if(i < vals.Count - 1)
                {
                    cols.Append(",");
                    values.Append(",");
                }
                i++;
            }
            cmd.CommandText = "Insert into " + tableName + " (" + cols.ToString() + ") " + "Values (" + values.ToString() + ")";

            foreach (var val in vals)
            {
                cmd.Parameters.AddWithValue("@"+val.Key, val.Value);
            }
          
            // True only when exactly one row was inserted.
            return cmd.ExecuteNonQuery() == 1;
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="vals">列名-值 映射</param>
        /// <param name="whereName">行过滤列名</param>
        /// <param name="whereValue">行过滤值</param>
        /// <returns></returns>
        public bool Update(string tableName, Dictionary<string, object> vals, String whereName, object whereValue)
        {
            if (vals == null) return false;

            StringBuilder valsets = new StringBuilder();

            int i = 0;
            foreach (var val in vals)
            {
                // For keys BuildVersion and ProductVersion with whereName DeviceType, the text
                // becomes Update T set BuildVersion=@BuildVersion,ProductVersion=@ProductVersion
                // where DeviceType=@findField.
                valsets.Append(val.Key+"=@"+val.Key);
                if (i < vals.Count - 1)
                {
                    valsets.Append(",");
                }
                i++;
            }

            cmd.CommandText = "Update " + tableName + " set " + valsets.ToString() + " where " + whereName + "=@findField";

            foreach (var val in vals)
            {
                cmd.Parameters.AddWithValue("@" + val.Key, val.Value);
            }
            cmd.Parameters.AddWithValue("@findField", whereValue);
            // Every row matching the condition is changed, but true comes back only when exactly
            // one row was.
            return cmd.ExecuteNonQuery() == 1;
        }

        /// <summary>
        /// 插入或更新数据,根据whereValue是否存在DataBase中判断，存在则更新，不存在则插入新列
        /// </summary>
        /// <param name="tablename">表名</param>
        /// <param name="vals">插入或更新的值</param>
        /// <param name="whereName">更新条件属性</param>
        /// <param name="whereValue">更新条件值</param>
        /// <returns></returns>
        public Boolean InsertOrUpdate(string tablename, Dictionary<string, object> vals, String whereName, object whereValue)
        {
            if (IsContented(tablename, whereName, whereValue) == false)
            {
                // On the insert path the condition column is added to the caller's own dictionary,
                // which keeps it afterwards; a map that already holds whereName throws
                // ArgumentException here.
                vals.Add(whereName, whereValue);
                return Insert(tablename, vals);
            }
            return Update(tablename, vals, whereName, whereValue);
        }

        /// <summary>
        /// 删除表中数据
        /// </summary>
        /// <param name="tablename">表名</param>
        /// <param name="whereName"></param>
        /// <param name="whereValue"></param>
        public void Delete(string tablename, string whereName, object whereValue)
        {
            string strSql = null;

            // With a null whereName every row of the table is deleted.
            strSql = "delete from " + tablename;
            cmd.Parameters.Clear();
            if (whereName != null)
            {
                strSql = strSql + " where " + whereName + "=@whereValue";
                cmd.Parameters.AddWithValue("@whereValue", whereValue);
            }

            // BeginTransaction needs the connection already open; if ExecuteNonQuery throws, the
            // transaction is disposed without a commit and the delete is rolled back.
            using(SQLiteTransaction tran= cmd.Connection.BeginTransaction())
            {
                cmd.CommandText = strSql;
                cmd.ExecuteNonQuery();
                tran.Commit();
            }
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable Select(String sql)
        {
            // Parameters already on the command stay bound, which is how callers pass @deviceType
            // into the query.
            cmd.CommandText = sql;
            SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
            DataSet ds = new DataSet();
            da.Fill(ds);
            // The result is the first table of the DataSet; a query that matches nothing still
            // yields a table with its columns and zero rows.
            return ds.Tables[0];
        }
        #endregion
    }
}
