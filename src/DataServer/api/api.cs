/*
 * Shared contract types for the data API. tongyong<T> is the code, msg and data envelope of every
 * reply, and each get_* class fixes T to one payload, mostly a list of a *Data row class. A few
 * plain classes are request bodies: a distribution cabinet name, a name with a type, a login form
 * and a lighting control command. The non-generic static tongyong is a separate, empty type; C#
 * tells the two apart by their number of type parameters.
 */
using System.Collections.Generic;

namespace DataServer.api
{
    /// <summary>
    /// 通用：接口返回的 code/msg/data 信封
    /// </summary>
    public static class tongyong
    {
    }

    /// <summary>
    /// Unset fields serialize as their defaults: code is 0, msg is null, and data is null for
    /// reference payloads.
    /// </summary>
    public class tongyong<T>
    {
        public int code { get; set; }
        public string msg { get; set; }
        public T data { get; set; }
    }

    /// <summary>配电柜名称（GET 请求体）</summary>
    public class select_switching_name
    {
        /// <summary>
        /// name is the only field. select_switching_room below adds type.
        /// </summary>
        public string name { get; set; }
    }

    /// <summary>配电柜名称与类型 电流|电压（GET 请求体）</summary>
    public class select_switching_room
    {
        /// <summary>
        /// type is plain text; nothing in this class limits it to the two values its comment lists.
        /// </summary>
        public string name { get; set; }
        public string type { get; set; }
    }

    /// <summary>登录表单</summary>
    public class Test
    {
        /// <summary>
        /// username and password are plain strings, and this class does no checking of either.
        /// </summary>
        public string username { get; set; }
        public string password { get; set; }
    }

    /// <summary>照明控制指令</summary>
    public class data
    {
        public string dev { get; set; }
        public string m { get; set; }
        public int v { get; set; }
    }

    /// <summary>
    /// Carries one data object rather than a list, unlike most envelopes in this file.
    /// </summary>
    public class get_information : tongyong<data> { }

    public class get_realtime_load : tongyong<List<realtime_loadData>> { }
    /// <summary>
    /// Pairs a count with a nullable power value. LoadCount is 0 when unset.
    /// </summary>
    public class realtime_loadData
    {
        public int LoadCount { get; set; }
        public decimal? P { get; set; }
    }

    public class get_realtime_data : tongyong<List<realtime_dataData>> { }
    /// <summary>
    /// P may be null, but LoadRate, ConversionRate and DeviceState default to 0. In those three
    /// fields, a missing value and a zero look the same.
    /// </summary>
    public class realtime_dataData
    {
        public decimal? P { get; set; }
        public decimal LoadRate { get; set; }
        public decimal ConversionRate { get; set; }
        public int DeviceState { get; set; }
    }

    public class get_distribution_power : tongyong<List<distribution_powerData>> { }
    public class distribution_powerData
    {
        /// <summary>
        /// time is text, so its format is whatever the code filling it writes. The same holds for
        /// every time field below.
        /// </summary>
        public string time { get; set; }
        public decimal? P { get; set; }
    }

    public class get_current_voltage : tongyong<List<current_voltageData>> { }
    public class current_voltageData
    {
        public string time { get; set; }
        public decimal? A { get; set; }
        public decimal? B { get; set; }
        public decimal? C { get; set; }
    }

    public class get_essential_information : tongyong<List<essential_informationData>> { }
    /// <summary>
    /// Every field is a string, including the ratings and the date, so values pass through as text
    /// with no numeric or date type.
    /// </summary>
    public class essential_informationData
    {
        public string DeviceName { get; set; }
        public string UnitType { get; set; }
        public string ManuFacturer { get; set; }
        public string RatedCapacity { get; set; }
        public string NominalVoltage { get; set; }
        public string CarryDate { get; set; }
        public string CarryState { get; set; }
    }

    public class get_device_parameter : tongyong<List<device_parameterData>> { }
    public class device_parameterData
    {
        public string DeviceName { get; set; }
        public string Parameter { get; set; }
    }

    public class get_device_details : tongyong<List<device_detailsData>> { }
    public class device_detailsData
    {
        public string DeviceName { get; set; }
        /// <summary>
        /// DeviceState is an int and Illuminance is text, so the set of state codes is defined by
        /// the code that fills them.
        /// </summary>
        public int DeviceState { get; set; }
        public decimal? P { get; set; }
        public string Illuminance { get; set; }
    }

    public class get_running_status : tongyong<List<running_statusData>> { }
    public class running_statusData
    {
        public string DeviceName { get; set; }
        public int DeviceState { get; set; }
        public decimal? EH { get; set; }
    }

    public class get_fault_condition : tongyong<List<fault_conditionData>> { }
    public class fault_conditionData
    {
        /// <summary>
        /// Three separate counts. Nothing here enforces that NormalNumber and AbnormalNumber add up
        /// to DeviceNumber.
        /// </summary>
        public int DeviceNumber { get; set; }
        public int NormalNumber { get; set; }
        public int AbnormalNumber { get; set; }
    }

    public class get_daily_electricity : tongyong<List<daily_electricityData>> { }
    public class daily_electricityData
    {
        public decimal? CurrentDate { get; set; }
        /// <summary>
        /// Two nullable values, so null stays distinct from 0.
        /// </summary>
        public decimal? YesterDay { get; set; }
    }

    public class get_electrical_ranking : tongyong<List<electrical_rankingData>> { }
    public class electrical_rankingData
    {
        public string ElectricaName { get; set; }
        /// <summary>
        /// Pairs a text label with a nullable value.
        /// </summary>
        public decimal? ElectricaValue { get; set; }
    }

    public class get_electrical_condition : tongyong<List<electrical_conditionData>> { }
    /// <summary>
    /// Nine nullable figures: three pairs for day, month and year, plus a Dency value for each of
    /// those three.
    /// </summary>
    public class electrical_conditionData
    {
        public decimal? ToDay { get; set; }
        public decimal? YearDay { get; set; }
        public decimal? ThisMonth { get; set; }
        public decimal? LastMonth { get; set; }
        public decimal? ThisYear { get; set; }
        public decimal? LastYear { get; set; }
        public decimal? DayDency { get; set; }
        public decimal? MonthDency { get; set; }
        public decimal? YearDency { get; set; }
    }

    public class get_electric_quantity : tongyong<List<electric_quantityData>> { }
    public class electric_quantityData
    {
        public string time { get; set; }
        /// <summary>
        /// EH is nullable, so a point whose reading was NULL can be sent as null rather than 0.
        /// </summary>
        public decimal? EH { get; set; }
    }

    public class get_energy_trend : tongyong<List<energy_trendData>> { }
    public class energy_trendData
    {
        public string time { get; set; }
        public decimal? EH { get; set; }
    }

    public class get_power_load : tongyong<List<power_loadData>> { }
    public class power_loadData
    {
        public string time { get; set; }
        public decimal? P { get; set; }
    }

    public class get_room_electricity : tongyong<List<room_electricityData>> { }
    public class room_electricityData
    {
        public string time { get; set; }
        public decimal? EH { get; set; }
    }

    public class get_equipment_monitoring : tongyong<List<equipment_monitoringData>> { }
    public class equipment_monitoringData
    {
        public int SerialNumber { get; set; }
        public string DeviceName { get; set; }
        public decimal? EH { get; set; }
        public int DeviceState { get; set; }
    }

    public class get_cell_ranking : tongyong<List<cell_rankingData>> { }
    public class cell_rankingData
    {
        public string CellName { get; set; }
        public decimal? EH { get; set; }
    }

    public class get_building_lighting : tongyong<List<building_lightingData>> { }
    public class building_lightingData
    {
        public string BuildingName { get; set; }
        public decimal? BuildingValue { get; set; }
    }

    public class get_lighting_load : tongyong<List<lighting_loadData>> { }
    public class lighting_loadData
    {
        public string time { get; set; }
        public decimal? P { get; set; }
    }

    public class get_illumination_load : tongyong<List<illumination_loadData>> { }
    public class illumination_loadData
    {
        public string time { get; set; }
        /// <summary>
        /// ToDay and YearDay are nullable figures for each time point, while Tendency is text.
        /// </summary>
        public decimal? ToDay { get; set; }
        public decimal? YearDay { get; set; }
        public string Tendency { get; set; }
    }

    public class get_lighting_strategy : tongyong<List<lighting_strategyData>> { }
    public class lighting_strategyData
    {
        public string StrategyName { get; set; }
        /// <summary>
        /// StrategyState is an int here but a string in Model.lighting_strategy, so filling one
        /// from the other needs a conversion.
        /// </summary>
        public int StrategyState { get; set; }
    }

    public class get_lighting_monitoring : tongyong<List<lighting_monitoringData>> { }
    public class lighting_monitoringData
    {
        /// <summary>
        /// Four counts for a lighting summary, each defaulting to 0.
        /// </summary>
        public int DeviceNumber { get; set; }
        public int BlackoutNumber { get; set; }
        public int LightNumber { get; set; }
        public int OffNumber { get; set; }
    }

    public class get_air_conditioner : tongyong<List<air_conditionerData>> { }
    public class air_conditionerData
    {
        public string time { get; set; }
        public decimal? P { get; set; }
    }

    public class get_water_consumption : tongyong<List<water_consumptionData>> { }
    public class water_consumptionData
    {
        public string time { get; set; }
        public decimal? WaterValue { get; set; }
    }

    public class get_gas_consumption : tongyong<List<gas_consumptionData>> { }
    public class gas_consumptionData
    {
        public string time { get; set; }
        /// <summary>
        /// GasValue is non-nullable, unlike WaterValue above, so it reads 0 rather than null when
        /// unset.
        /// </summary>
        public decimal GasValue { get; set; }
    }

    public class get_meteorological_station : tongyong<List<meteorological_stationData>> { }
    public class meteorological_stationData
    {
        /// <summary>
        /// Weather entries are pairs of name and value, both as text.
        /// </summary>
        public string WeatherName { get; set; }
        public string WeatherValue { get; set; }
    }

    public class get_carbon_emission : tongyong<List<carbon_emissionData>> { }
    public class carbon_emissionData
    {
        public string time { get; set; }
        /// <summary>
        /// Holds three nullable series for each time point.
        /// </summary>
        public decimal? PrimaryCirculation { get; set; }
        public decimal? CollateralCirculation { get; set; }
        public decimal? TerrestrialSource { get; set; }
    }

    public class get_carbon_flux : tongyong<List<carbon_fluxData>> { }
    /// <summary>
    /// A tree with three levels: carbon_fluxData holds secondlevel items in list, and secondlevel
    /// holds threelevel leaves, which have no list.
    /// </summary>
    public class carbon_fluxData
    {
        public string AggregateName { get; set; }
        public decimal AggregateValue { get; set; }
        public List<secondlevel> list { get; set; }
    }
    public class secondlevel
    {
        public string SecondName { get; set; }
        public decimal SecondValue { get; set; }
        public List<threelevel> list { get; set; }
    }
    public class threelevel
    {
        public string ThreeName { get; set; }
        public decimal ThreeValue { get; set; }
    }

    public class get_carbon_intensity : tongyong<List<carbon_intensityData>> { }
    public class carbon_intensityData
    {
        public string time { get; set; }
        /// <summary>
        /// Holds two nullable figures for each time point.
        /// </summary>
        public decimal? CarbonPer { get; set; }
        public decimal? ArealCarbon { get; set; }
    }

    public class get_carbon_offset : tongyong<List<carbon_offsetData>> { }
    public class carbon_offsetData
    {
        public decimal CarbonOffse { get; set; }
    }

    public class get_carbon_reduction : tongyong<List<carbon_reductionData>> { }
    public class carbon_reductionData
    {
        /// <summary>
        /// Uses double rather than the decimal used elsewhere in this file, for both the total and
        /// the carbon_reduction breakdown items.
        /// </summary>
        public double Aount { get; set; }
        public List<carbon_reduction> list { get; set; }
    }
    public class carbon_reduction
    {
        public double AirConditioner { get; set; }
        public double Illumination { get; set; }
        public double Other { get; set; }
    }

    public class get_general_catalogue : tongyong<List<general_catalogueData>> { }
    public class general_catalogueData
    {
        /// <summary>
        /// Five non-nullable totals, each 0 when unset.
        /// </summary>
        public decimal TotalRelease { get; set; }
        public decimal CarbonReduction { get; set; }
        public decimal CarbonOffset { get; set; }
        public decimal Electricity { get; set; }
        public decimal NaturalGas { get; set; }
    }
}
