-- Schema of the integration server's database (tables read and written by VeltevikDatabaseWrapper).
-- Each table is created when it is missing, so the same script creates a new database and updates an existing one.
-- GO-separated T-SQL, run by VeltevikSqlWrapper.ExecuteScript.
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'Connections')
CREATE TABLE [dbo].[Connections] (
	conn_id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	conn_name NVARCHAR(255) NULL,
	conn_type NVARCHAR(255) NULL,
	conn_xml NVARCHAR(MAX) NULL,
	conn_updateddate DATETIME NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'Processes')
CREATE TABLE [dbo].[Processes] (
	proc_id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	proc_name NVARCHAR(255) NULL,
	proc_type NVARCHAR(255) NULL,
	proc_sourceid INT NULL,
	proc_targetid INT NULL,
	proc_sourceobject NVARCHAR(255) NULL,
	proc_targetobject NVARCHAR(255) NULL,
	proc_clientnumber INT NULL,
	proc_isscheduled NVARCHAR(1) NULL,
	proc_server NVARCHAR(50) NULL,
	proc_xml XML NULL,
	proc_updateddate DATETIME NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'Actions')
CREATE TABLE [dbo].[Actions] (
	act_id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	act_procid INT NOT NULL,
	act_status NVARCHAR(50) NULL,
	act_starttype NVARCHAR(50) NULL,
	act_datetime DATETIME NULL,
	act_createddate DATETIME NULL,
	act_finishdate DATETIME NULL,
	act_server NVARCHAR(50) NULL,
	act_xml NVARCHAR(MAX) NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'DataService')
CREATE TABLE [dbo].[DataService] (
	dase_id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	dase_name NVARCHAR(255) NULL,
	dase_type NVARCHAR(255) NULL,
	dase_procid INT NULL,
	dase_sourceid INT NULL,
	dase_targetid INT NULL,
	dase_targetobject NVARCHAR(255) NULL,
	dase_isscheduled NVARCHAR(1) NULL,
	dase_server NVARCHAR(50) NULL,
	dase_xml XML NULL,
	dase_updateddate DATETIME NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'DataServiceQueue')
CREATE TABLE [dbo].[DataServiceQueue] (
	dasq_id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	dasq_daseid INT NOT NULL,
	dasq_status NVARCHAR(50) NULL,
	dasq_starttype NVARCHAR(50) NULL,
	dasq_datetime DATETIME NULL,
	dasq_createddate DATETIME NULL,
	dasq_finishdate DATETIME NULL,
	dasq_server NVARCHAR(50) NULL,
	dasq_xml NVARCHAR(MAX) NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'ServiceData')
CREATE TABLE [dbo].[ServiceData] (
	seda_id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	seda_daseid INT NOT NULL,
	seda_mappingid INT NULL,
	seda_datetime DATETIME NULL,
	seda_isheading NVARCHAR(1) NULL,
	seda_checksum NVARCHAR(50) NULL,
	seda_deleted INT NULL,
	seda_xml XML NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'DataMapping')
CREATE TABLE [dbo].[DataMapping] (
	map_id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	map_procid INT NOT NULL,
	map_sourceid NVARCHAR(255) NULL,
	map_targetid NVARCHAR(255) NULL,
	map_description NVARCHAR(MAX) NULL,
	map_lastsyncdate DATETIME NULL,
	map_isdeleted NVARCHAR(1) NULL,
	map_xml NVARCHAR(MAX) NULL,
	map_updateddate DATETIME NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'IntData')
CREATE TABLE [dbo].[IntData] (
	data_id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	data_mappingid INT NULL,
	data_datetime DATETIME NULL,
	data_protect NVARCHAR(1) NULL,
	data_xml NVARCHAR(MAX) NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'ChangedData')
CREATE TABLE [dbo].[ChangedData] (
	chan_id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	chan_procid INT NULL,
	chan_guid NVARCHAR(50) NULL,
	chan_datetime DATETIME NULL,
	chan_xml NVARCHAR(MAX) NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'Logs')
CREATE TABLE [dbo].[Logs] (
	log_id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	log_level INT NULL,
	log_createddate DATETIME NULL,
	log_procid INT NULL,
	log_actid INT NULL,
	log_serviceid INT NULL,
	log_serviceactid INT NULL,
	log_recordtype NVARCHAR(255) NULL,
	log_recordid NVARCHAR(255) NULL,
	log_message NVARCHAR(MAX) NULL,
	log_xml NVARCHAR(MAX) NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'Users')
CREATE TABLE [dbo].[Users] (
	user_id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	user_name NVARCHAR(255) NULL,
	user_logon NVARCHAR(255) NULL,
	user_password NVARCHAR(255) NULL,
	user_emailaddress NVARCHAR(255) NULL,
	user_veltevik_service NVARCHAR(255) NULL,
	user_veltevik_permissiongroups NVARCHAR(MAX) NULL,
	user_language NVARCHAR(10) NULL,
	user_isactive NVARCHAR(1) NULL,
	user_lastlogon DATETIME NULL,
	user_lastaddress NVARCHAR(255) NULL,
	user_sessionid NVARCHAR(50) NULL
)
GO
IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'ServerInfo')
CREATE TABLE [dbo].[ServerInfo] (
	srv_id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
	srv_name NVARCHAR(255) NULL,
	srv_guid NVARCHAR(50) NULL,
	srv_updateddate DATETIME NULL
)
GO
