/*
 * Base for every test class: a shared HttpClient aimed at the running site, helpers that seed rows
 * straight into the MariaDB database, and helpers that call a path and unwrap the JSON envelope.
 * xUnit builds a new instance for each test, so the constructor wipes the database first. Parallel
 * runs are switched off because all tests share that one database and its wipe.
 */
using MySqlConnector;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelbeVel.Tests
{
    /// <summary>
    /// Calls the running site as the dashboard does and seeds its MariaDB database.
    /// </summary>
    public abstract class Site
    {
        /// <summary>
        /// MELBEVEL_URL and MELBEVEL_DB override the local defaults for the site and the database.
        /// </summary>
        static readonly HttpClient http = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("MELBEVEL_URL") ?? "http://127.0.0.1:8080") };
        static readonly string db = Environment.GetEnvironmentVariable("MELBEVEL_DB") ?? "Server=127.0.0.1;Port=3306;Database=melbevel;User ID=melbevel;Password=melbevel";

        /// <summary>
        /// Set once, when the class is first used, so every test in a run shares these instants
        /// while the clock moves on.
        /// </summary>
        protected static readonly DateTime Now = DateTime.Now;
        /// <summary>The current whole hour.</summary>
        protected static readonly DateTime Hour = Now.Date.AddHours(Now.Hour);
        protected static readonly DateTime Today = Now.Date;
        protected static readonly DateTime MonthStart = new DateTime(Now.Year, Now.Month, 1);
        protected static readonly DateTime LastMonth = MonthStart.AddMonths(-1);

        /// <summary>Use from midnight to the current whole hour: none before 01:00, when both are one instant.</summary>
        protected static decimal SinceMidnight(decimal use)
        {
            return Hour == Today ? 0 : use;
        }

        /// <summary>Use that falls in the current month: none at a time in an earlier month.</summary>
        protected static decimal ThisMonth(DateTime time, decimal use)
        {
            return time.Month == Now.Month ? use : 0;
        }

        /// <summary>Empties every table and drops the month tables, so each test seeds its own rows.</summary>
        protected Site()
        {
            // Month tables are dropped rather than emptied, so tests can check that the site
            // creates them again.
            foreach (string table in new[] { "device_info", "water_data", "gas_data", "electricity_price", "electricity_quantity", "lighting_strategy", "planned_energy", "device_operation" })
            {
                Exec("delete from " + table);
            }
            // The underscores are escaped because LIKE reads _ as any single character.
            using (var conn = Open())
            using (var reader = new MySqlCommand("select table_name from information_schema.tables where table_schema=database() and table_name like 'electricity\\_data\\_%'", conn).ExecuteReader())
            {
                var names = new System.Collections.Generic.List<string>();
                while (reader.Read()) names.Add(reader.GetString(0));
                // The names are gathered and the reader closed before dropping, since the
                // connection cannot run another command while a reader is open on it.
                reader.Close();
                foreach (string name in names) new MySqlCommand("drop table " + name, conn).ExecuteNonQuery();
            }
        }

        static MySqlConnection Open()
        {
            var conn = new MySqlConnection(db);
            conn.Open();
            return conn;
        }

        protected static object Exec(string sql, params object[] values)
        {
            using (var conn = Open())
            using (var cmd = new MySqlCommand(sql, conn))
            {
                // Values bind by position: the first value after sql is @p0, the next @p1, and so
                // on.
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                // The first column of the first row is what TableExists reads; inserts and deletes
                // ignore the result.
                return cmd.ExecuteScalar();
            }
        }

        protected static bool TableExists(DateTime month)
        {
            return Convert.ToInt32(Exec("select count(*) from information_schema.tables where table_schema=database() and table_name=@p0", "electricity_data_" + month.ToString("yyyyMM"))) == 1;
        }

        protected static void Device(int id, string name, string floor = "科技馆一楼")
        {
            // The default floor is served by 配电室1.
            Exec("insert into device_info (DeviceId, DeviceName, FloorName) values (@p0, @p1, @p2)", id, name, floor);
        }

        /// <summary>A reading in its month's table, made the way the site's CreateTable makes it.</summary>
        protected static void Reading(int device, DateTime time, decimal? eh, decimal? p = null, decimal? i = null, decimal? u = null, decimal? rating = null)
        {
            // Each reading goes into its own month's table, created if needed, so a reading dated
            // last month lands where last month is read.
            string table = "electricity_data_" + time.ToString("yyyyMM");
            Exec("create table if not exists " + table + " (ElectricityId int not null auto_increment primary key, DeviceId int, EH decimal(18,4), P decimal(18,4), Kvar decimal(18,4)," +
                " Ia decimal(18,4), Ib decimal(18,4), Ic decimal(18,4), Ua decimal(18,4), Ub decimal(18,4), Uc decimal(18,4), ServiceRating decimal(18,4), CreateTime datetime, EntireTime datetime," +
                " Reserve1 varchar(255), Reserve2 varchar(255), Reserve3 varchar(255), Reserve4 varchar(255), Reserve5 varchar(255))");
            // One current i and one voltage u fill the three phases as i, i + 1 and i + 2, for
            // example 10, 11 and 12, and a null leaves all three null. CreateTime and EntireTime
            // both take the reading's time.
            Exec("insert into " + table + " (DeviceId, EH, P, Ia, Ib, Ic, Ua, Ub, Uc, ServiceRating, CreateTime, EntireTime) values (@p0, @p1, @p2, @p3, @p3 + 1, @p3 + 2, @p4, @p4 + 1, @p4 + 2, @p5, @p6, @p6)",
                device, eh, p, i, u, rating, time);
        }

        /// <summary>A cumulative meter counting perHour an hour since 2000: one reading at each distinct time.</summary>
        protected static void Meter(int device, decimal perHour, params DateTime[] times)
        {
            // Callers' instants can coincide, as Today and MonthStart do on the 1st, and Distinct
            // keeps one row for each. With perHour 3, readings a day apart differ by 72.
            foreach (DateTime time in times.Distinct()) Reading(device, time, perHour * Hours(new DateTime(2000, 1, 1), time));
        }

        protected static decimal Hours(DateTime from, DateTime to)
        {
            // A 30-day month gives 720, and spans that do not fall on the hour keep their
            // fraction.
            return (decimal)(to - from).TotalHours;
        }

        protected static void Water(DateTime time, decimal? value)
        {
            Exec("insert into water_data (WaterYield, EntireTime) values (@p0, @p1)", value, time);
        }

        protected static void Gas(DateTime time, decimal? value)
        {
            Exec("insert into gas_data (GasConsumption, EntireTime) values (@p0, @p1)", value, time);
        }

        protected static string Text(string path)
        {
            var response = http.GetAsync(path).Result;
            Assert.Equal(200, (int)response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The envelope of a GET, with a JSON body where one is given.</summary>
        protected static JObject Get(string path, object body = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path);
            // A body, when given, goes out as JSON on the GET itself, where the body-reading jobs
            // look for it.
            if (body != null) request.Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = http.SendAsync(request).Result;
            // Job failures still arrive as HTTP 200; their status is the envelope's code, which
            // callers check.
            Assert.Equal(200, (int)response.StatusCode);
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>The data of a call that must answer code 200 "成功".</summary>
        protected static JToken Data(string path, object body = null)
        {
            JObject envelope = Get(path, body);
            Assert.Equal(200, (int)envelope["code"]);
            Assert.Equal("成功", (string)envelope["msg"]);
            return envelope["data"];
        }

        protected static HttpResponseMessage Send(HttpMethod method, string path, string json = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            // No status is checked here, so the caller can inspect any response.
            return http.SendAsync(request).Result;
        }
    }
}
