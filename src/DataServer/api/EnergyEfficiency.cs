/*
 * Response types for the energy-efficiency endpoints. Each get_*_response is tongyong<T> with a
 * fixed payload type, so every reply has the same code, msg and data shape. Most payloads use
 * non-nullable decimals, which serialize as 0 when never set. This differs from the nullable
 * fields of the Model classes.
 */
using System.Collections.Generic;

namespace DataServer.api.EnergyEfficiency
{
    /// <summary>
    /// amount_energy is sent in the data field as a single object, not a list.
    /// </summary>
    public class get_amount_energy_response : tongyong<amount_energy> { }
    public class amount_energy
    {
        public decimal Energy { get; set; }
        public decimal PowerSavingRate { get; set; }
    }

    /// <summary>
    /// The nine figures form three prefixes times three kinds: electricity, gas and water.
    /// </summary>
    public class get_classified_energy_response : tongyong<classified_energy> { }
    public class classified_energy
    {
        public decimal ModernElectricity { get; set; }
        public decimal ModernGas { get; set; }
        public decimal ModernWater { get; set; }
        public decimal UpperElectricity { get; set; }
        public decimal UpperGas { get; set; }
        public decimal UpperWater { get; set; }
        public decimal YoyElectricity { get; set; }
        public decimal YoyGas { get; set; }
        public decimal YoyWater { get; set; }
    }

    /// <summary>
    /// Of these fields, only InstrumentAddress has a property of the same name in
    /// Model.device_operation.
    /// </summary>
    public class get_device_operation_response : tongyong<List<device_operation_response>> { }
    public class device_operation_response
    {
        public string SystematicName { get; set; }
        public string InstrumentAddress { get; set; }
        public int SystematicState { get; set; }
        public string InstrumentType { get; set; }
    }

    /// <summary>
    /// This electricity_price differs from Model.electricity_price only in Month, which is a string
    /// here and an int there.
    /// </summary>
    public class get_electricity_price_response : tongyong<List<electricity_price>> { }
    public class electricity_price
    {
        public string Month { get; set; }
        public decimal? Cost { get; set; }
        public decimal? UnitPrice { get; set; }
    }

    public class get_energy_benchmarking_response : tongyong<energy_benchmarking> { }
    public class energy_benchmarking
    {
        /// <summary>
        /// The three leading fields are strings, while the rest are decimals.
        /// </summary>
        public string WateConsumption { get; set; }
        public string EnergyConsumption { get; set; }
        public string BuildingArea { get; set; }
        public decimal AvgWaterConsumption { get; set; }
        public decimal AvgEnergyConsumption { get; set; }
        public decimal UnitBuildingArea { get; set; }
        public decimal YoyBuildingArea { get; set; }
        public decimal YoyEnergyConsumption { get; set; }
        public decimal YoyWaterConsumption { get; set; }
    }

    public class get_energy_calendar_response : tongyong<energy_calendar> { }
    /// <summary>
    /// Electricity, gas and water each get a Total plus a list of time and value points of the same
    /// shape.
    /// </summary>
    public class energy_calendar
    {
        public energy_calendar_list ElectricityList { get; set; }
        public energy_calendar_list GasList { get; set; }
        public energy_calendar_list WaterList { get; set; }
    }
    public class energy_calendar_list
    {
        public decimal Total { get; set; }
        public List<energy_calendar_data> List { get; set; }
    }
    public class energy_calendar_data
    {
        public string Time { get; set; }
        public decimal Value { get; set; }
    }

    public class get_energy_consumption_response : tongyong<List<energy_consumption>> { }
    public class energy_consumption
    {
        public string DeviceName { get; set; }
        public decimal OperatingPower { get; set; }
    }

    public class get_energy_flow_response : tongyong<energy_flow> { }
    /// <summary>
    /// A tree with a fixed three levels: energy_flow holds secondary_energy_flow items, which hold
    /// three_level_energy_flow leaves. The leaves have no data list of their own.
    /// </summary>
    public class energy_flow
    {
        public string Name { get; set; }
        public decimal Value { get; set; }
        public List<secondary_energy_flow> data { get; set; }
    }
    public class secondary_energy_flow
    {
        public string Name { get; set; }
        public decimal Value { get; set; }
        public List<three_level_energy_flow> data { get; set; }
    }
    public class three_level_energy_flow
    {
        public string Name { get; set; }
        public decimal Value { get; set; }
    }

    public class get_energy_trend_response : tongyong<List<energy_trend>> { }
    /// <summary>
    /// Month is a string label, and Plan and Value sit side by side for each month.
    /// Model.planned_energy instead keeps Month as an int and Plan as a nullable decimal.
    /// </summary>
    public class energy_trend
    {
        public string Month { get; set; }
        public decimal Plan { get; set; }
        public decimal Value { get; set; }
    }

    public class get_itemize_energy_response : tongyong<itemize_energy> { }
    public class itemize_energy
    {
        public decimal Lighting { get; set; }
        public decimal AirConditioning { get; set; }
        public decimal Lift { get; set; }
        public decimal Other { get; set; }
    }

    public class get_multi_rate_response : tongyong<List<multi_rate>> { }
    /// <summary>
    /// Holds the same five measures as Model.electricity_quantity, but they are non-nullable here,
    /// and Time takes the place of Remark1.
    /// </summary>
    public class multi_rate
    {
        public string Time { get; set; }
        public decimal PointedMeasure { get; set; }
        public decimal PeakMeasure { get; set; }
        public decimal FlatMeasure { get; set; }
        public decimal ValleyMeasure { get; set; }
        public decimal DeepValleyMeasure { get; set; }
    }

    public class get_unit_consumption_response : tongyong<unit_consumption> { }
    /// <summary>
    /// The only payload in this file whose property names are lower case and joined by underscores.
    /// </summary>
    public class unit_consumption
    {
        public decimal unit_building_area { get; set; }
        public decimal avg_energy_consumption { get; set; }
        public decimal avg_water_consumption { get; set; }
    }
}
