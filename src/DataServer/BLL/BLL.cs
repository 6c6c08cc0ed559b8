/*
 * Reads database tables into lists of model objects. base_bll<T> builds a select over the table
 * named after T, adds an optional filter, and passes the SQL to DbHelperMySQL.Query. Each subclass
 * binds one Model type, and so one table. electricity_data also works with month tables named
 * electricity_data_ plus yyyyMM: it reads one month, runs a caller-built query, checks
 * information_schema for a table and creates a month's table.
 */
using DataServer.DAL;
using MySqlConnector;
using System.Collections.Generic;

namespace DataServer.BLL
{
    /// <summary>
    /// 业务类的公共部分：按条件读取与模型同名的表
    /// </summary>
    public class base_bll<T> where T : new()
    {
        /// <summary>
        /// 获得数据列表，strWhere 为空时返回全部行
        /// </summary>
        public List<T> GetModelList(string strWhere)
        {
            // Type.Name drops the namespace, so for Model.device_info the table read is
            // device_info.
            return GetList(typeof(T).Name, strWhere);
        }

        protected static List<T> GetList(string table, string strWhere)
        {
            string sql = "select * from " + table;
            // strWhere must not be null, since Trim is called on it. Text made only of spaces
            // counts as no filter.
            if (strWhere.Trim() != "")
            {
                // The condition is raw SQL text appended as it is. For example, "DeviceId=3" gives
                // select * from device_info where DeviceId=3.
                sql += " where " + strWhere;
            }
            return DbHelperMySQL.Query<T>(sql);
        }
    }

    public class device_info : base_bll<Model.device_info> { }
    public class water_data : base_bll<Model.water_data> { }
    public class gas_data : base_bll<Model.gas_data> { }
    public class electricity_price : base_bll<Model.electricity_price> { }
    public class electricity_quantity : base_bll<Model.electricity_quantity> { }
    public class lighting_strategy : base_bll<Model.lighting_strategy> { }
    public class planned_energy : base_bll<Model.planned_energy> { }
    public class device_operation : base_bll<Model.device_operation> { }

    /// <summary>
    /// 电量数据，按月分表：electricity_data_yyyyMM
    /// </summary>
    public class electricity_data : base_bll<Model.electricity_data>
    {
        /// <summary>
        /// 获得某月分表的数据列表，分表不存在时为空列表
        /// </summary>
        public List<Model.electricity_data> GetModelListDate(string strWhere, string yyyyMM)
        {
            try
            {
                // This binds to the inherited two-argument GetList, because the public overload
                // below takes three arguments.
                return GetList("electricity_data_" + yyyyMM, strWhere);
            }
            catch (MySqlException ex) when (ex.ErrorCode == MySqlErrorCode.NoSuchTable)
            {
                // Only a missing table is caught. Any other MySqlException still propagates to the
                // caller.
                return new List<Model.electricity_data>();
            }
        }

        /// <summary>
        /// 执行给定的查询（各月分表的 UNION ALL），其余两个参数各调用处均为空
        /// </summary>
        public List<Model.electricity_data> GetList(string strSql, string strWhere, string filedOrder)
        {
            return DbHelperMySQL.Query<Model.electricity_data>(strSql);
        }

        /// <summary>
        /// 数据库中是否存在该表
        /// </summary>
        public bool IsExistsTable(string database, string table)
        {
            object count = DbHelperMySQL.GetSingle("select count(*) from information_schema.tables where table_schema=@database and table_name=@table",
                new MySqlParameter("@database", database), new MySqlParameter("@table", table));
            // If ExecuteScalar returned null, Convert.ToInt32 would give 0, so the result would be
            // false.
            return System.Convert.ToInt32(count) > 0;
        }

        /// <summary>
        /// 创建某月的分表
        /// </summary>
        public void CreateTable(string yyyyMM)
        {
            // With if not exists, the call does nothing harmful for a month that already has its
            // table. ElectricityId, Kvar and the Reserve columns have no property in
            // Model.electricity_data, so Query skips them when reading.
            DbHelperMySQL.ExecuteSql("create table if not exists electricity_data_" + yyyyMM + " (" +
                "ElectricityId int not null auto_increment primary key, DeviceId int," +
                " EH decimal(18,4), P decimal(18,4), Kvar decimal(18,4), Ia decimal(18,4), Ib decimal(18,4), Ic decimal(18,4)," +
                " Ua decimal(18,4), Ub decimal(18,4), Uc decimal(18,4), ServiceRating decimal(18,4), CreateTime datetime, EntireTime datetime," +
                " Reserve1 varchar(255), Reserve2 varchar(255), Reserve3 varchar(255), Reserve4 varchar(255), Reserve5 varchar(255))");
        }
    }
}
