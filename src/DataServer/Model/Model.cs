/*
 * Row models filled by DbHelperMySQL.Query. Each class name is the table read by the base_bll of
 * the same name, and each property receives the column of the same name. Nullable properties stay
 * null for NULL columns, while int properties fall back to 0. get_carbon_measure wraps a list of
 * carbon_measureData in the tongyong envelope.
 */
using System;
using System.Collections.Generic;

namespace DataServer.Model
{
    /// <summary>设备信息</summary>
    public class device_info
    {
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string FloorName { get; set; }
    }

    /// <summary>电量数据（electricity_data_yyyyMM），EH 为累计读数，P 为功率</summary>
    public class electricity_data
    {
        /// <summary>
        /// Only these columns of an electricity_data_yyyyMM table are mapped. The table's
        /// ElectricityId, Kvar and Reserve columns have no property here.
        /// </summary>
        public int DeviceId { get; set; }
        public decimal? EH { get; set; }
        public decimal? P { get; set; }
        public decimal? Ia { get; set; }
        public decimal? Ib { get; set; }
        public decimal? Ic { get; set; }
        public decimal? Ua { get; set; }
        public decimal? Ub { get; set; }
        public decimal? Uc { get; set; }
        public decimal? ServiceRating { get; set; }
        /// <summary>
        /// CreateTime and EntireTime are both read from datetime columns of the month table.
        /// </summary>
        public DateTime? CreateTime { get; set; }
        public DateTime? EntireTime { get; set; }
    }

    /// <summary>水表数据（累计）</summary>
    public class water_data
    {
        public decimal? WaterYield { get; set; }
        public DateTime? EntireTime { get; set; }
    }

    /// <summary>燃气数据（累计）</summary>
    public class gas_data
    {
        public decimal? GasConsumption { get; set; }
        public DateTime? EntireTime { get; set; }
    }

    /// <summary>电费</summary>
    public class electricity_price
    {
        /// <summary>
        /// Month is an int here but a string in the API electricity_price, so building a response
        /// from this row needs a conversion.
        /// </summary>
        public int Month { get; set; }
        public decimal? Cost { get; set; }
        public decimal? UnitPrice { get; set; }
    }

    /// <summary>复费率电量：尖、峰、平、谷、深谷，Remark1 为时间</summary>
    public class electricity_quantity
    {
        public decimal? PointedMeasure { get; set; }
        public decimal? PeakMeasure { get; set; }
        public decimal? FlatMeasure { get; set; }
        public decimal? ValleyMeasure { get; set; }
        public decimal? DeepValleyMeasure { get; set; }
        public string Remark1 { get; set; }
    }

    /// <summary>照明策略</summary>
    public class lighting_strategy
    {
        public string StrategyName { get; set; }
        public string StrategyState { get; set; }
    }

    /// <summary>计划能耗：Type 为 电|水|天然气</summary>
    public class planned_energy
    {
        public string Type { get; set; }
        public int Month { get; set; }
        public decimal? Plan { get; set; }
    }

    /// <summary>设备运行</summary>
    public class device_operation
    {
        public string EntryName { get; set; }
        public string InstrumentAddress { get; set; }
        public string EquipmentClassification { get; set; }
    }

    /// <summary>碳计量</summary>
    public class get_carbon_measure : api.tongyong<List<carbon_measureData>> { }

    /// <summary>
    /// No base_bll binds carbon_measureData. It serves only as the item type of get_carbon_measure.
    /// </summary>
    public class carbon_measureData
    {
        public string time { get; set; }
        public decimal? CarbonValue { get; set; }
    }
}
