/*
 * Runs SQL against MySQL, opening a fresh connection for each call and disposing it before the
 * call returns. Query maps result rows onto new T objects by matching column names to property
 * names. GetSingle returns the first cell of a parameterized query. ExecuteSql returns the number
 * of affected rows.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;

namespace DataServer.DAL
{
    /// <summary>
    /// 数据库访问类：连接串取自 Web.config 的 connectionStrings["MySQL"]
    /// </summary>
    public static class DbHelperMySQL
    {
        public static string ConnectionString
        {
            // The connection string is read from configuration on every access. If the MySQL entry
            // is missing, the indexer returns null and this line throws NullReferenceException.
            get { return ConfigurationManager.ConnectionStrings["MySQL"].ConnectionString; }
        }

        /// <summary>
        /// 执行查询，按列名把每一行填进 T 的同名属性
        /// </summary>
        public static List<T> Query<T>(string sql) where T : new()
        {
            List<T> list = new List<T>();
            // Each call gets its own connection, and the using blocks close it even when the query
            // throws.
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                conn.Open();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    // Properties are looked up once per column, not once per row. GetProperty is
                    // case-sensitive and returns null when no property matches the column name.
                    PropertyInfo[] properties = new PropertyInfo[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        properties[i] = typeof(T).GetProperty(reader.GetName(i));
                    }
                    while (reader.Read())
                    {
                        T model = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Unmatched columns and NULL values are skipped, so the property keeps
                            // the value new T() gave it, such as null for decimal? or 0 for int.
                            if (properties[i] == null || reader.IsDBNull(i))
                            {
                                continue;
                            }
                            // For a decimal? property the target type becomes decimal, because
                            // ChangeType cannot convert to a Nullable type. A value that cannot be
                            // converted makes ChangeType throw.
                            Type type = Nullable.GetUnderlyingType(properties[i].PropertyType) ?? properties[i].PropertyType;
                            properties[i].SetValue(model, Convert.ChangeType(reader.GetValue(i), type));
                        }
                        list.Add(model);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 执行查询，返回第一行第一列
        /// </summary>
        public static object GetSingle(string sql, params MySqlParameter[] parameters)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                // ExecuteScalar returns null when the query returns no rows.
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行 SQL 语句，返回影响的行数
        /// </summary>
        public static int ExecuteSql(string sql)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
