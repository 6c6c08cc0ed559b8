-- DataServer 的表；电量数据按月分表 electricity_data_yyyyMM，由 electricity_data.CreateTable 在运行时建立
CREATE TABLE IF NOT EXISTS device_info (
  DeviceId int NOT NULL PRIMARY KEY,
  DeviceName varchar(100),
  FloorName varchar(100)
);
CREATE TABLE IF NOT EXISTS water_data (
  WaterId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  WaterYield decimal(18,4),
  EntireTime datetime
);
CREATE TABLE IF NOT EXISTS gas_data (
  GasId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  GasConsumption decimal(18,4),
  EntireTime datetime
);
CREATE TABLE IF NOT EXISTS electricity_price (
  Month int NOT NULL PRIMARY KEY,
  Cost decimal(18,2),
  UnitPrice decimal(18,4)
);
CREATE TABLE IF NOT EXISTS electricity_quantity (
  QuantityId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  PointedMeasure decimal(18,4),
  PeakMeasure decimal(18,4),
  FlatMeasure decimal(18,4),
  ValleyMeasure decimal(18,4),
  DeepValleyMeasure decimal(18,4),
  Remark1 varchar(50)
);
CREATE TABLE IF NOT EXISTS lighting_strategy (
  StrategyId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  StrategyName varchar(100),
  StrategyState varchar(20)
);
CREATE TABLE IF NOT EXISTS planned_energy (
  PlanId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Type varchar(20),
  Month int,
  Plan decimal(18,4)
);
CREATE TABLE IF NOT EXISTS device_operation (
  OperationId int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  EntryName varchar(100),
  InstrumentAddress varchar(100),
  EquipmentClassification varchar(100)
);
