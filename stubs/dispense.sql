/*
  dispense.sql - stands in for the SQL Server databases of the posworks and corum dispensing systems
  that MelvaZo reads (src/posworksAPI.cs, src/corumAPI.cs). SQL Server cannot run on Linux here, so
  this is a plain T-SQL script for a local SQL Server on Windows, with the same customers and
  scripts as dispense.json (ids as strings), but for customer 1009 and her script.

  <server> below is the dispense server saved in Settings (this computer, e.g. localhost).
  Part 1 (posworks, dispense type 1) must go on the named instance POSWORKS, which is where
  posworksAPI connects (<server>\POSWORKS, or the named pipe \\<server>\pipe\MSSQL$POSWORKS\sql\query,
  so enable Named Pipes for that instance if the pipe is used). Part 2 (corum, dispense type 4) must
  go on the default instance, which is where corumAPI connects (Data Source=<server>). Each part
  creates the SQL login itself. SQL Server authentication (mixed mode) must be enabled on both
  instances, because MelvaZo signs in as the login below (user melvazo, password as in
  dispense.json), which gets read access to both databases.

      sqlcmd -S .\POSWORKS -E -i dispense.sql     (for type 1: Integrations on <server>\POSWORKS)
      sqlcmd -S . -E -i dispense.sql              (for type 4: Corum on the default instance)

  Each command runs the whole file, so each instance also gets the other part's database, which
  no API reads there.

  The script can be run again: it drops and recreates its tables.
*/
SET NOCOUNT ON;
GO

/* ======================= Part 1: posworks, database Integrations ======================= */
USE master;
GO
IF NOT EXISTS (SELECT 1 FROM sys.server_principals WHERE name = N'melvazo')
    CREATE LOGIN melvazo WITH PASSWORD = N'Disp3nse!', CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF;
ELSE
    ALTER LOGIN melvazo WITH PASSWORD = N'Disp3nse!';
GO
IF DB_ID(N'Integrations') IS NULL
    CREATE DATABASE Integrations;
GO
USE Integrations;
GO
IF SCHEMA_ID(N'zephyr') IS NULL
    EXEC (N'CREATE SCHEMA zephyr');
GO
IF OBJECT_ID(N'zephyr.Script', N'U') IS NOT NULL DROP TABLE zephyr.Script;
IF OBJECT_ID(N'zephyr.Patient', N'U') IS NOT NULL DROP TABLE zephyr.Patient;
GO
-- Columns as posworksAPI selects them and Dapper maps them onto posworksPatientData.
CREATE TABLE zephyr.Patient (
    PatientID   varchar(20)   NOT NULL PRIMARY KEY,
    FirstName   nvarchar(50)  NOT NULL,
    LastName    nvarchar(50)  NOT NULL,
    Address     nvarchar(100) NOT NULL,
    Suburb      nvarchar(50)  NOT NULL,
    Postcode    varchar(10)   NOT NULL,
    dateOfBirth varchar(10)   NULL,      -- 'yyyy-MM-dd'
    custPhone   varchar(20)   NULL
);
-- Columns as posworksAPI selects them and Dapper maps them onto posworksScriptData.
CREATE TABLE zephyr.Script (
    PatientID        varchar(20)   NOT NULL REFERENCES zephyr.Patient (PatientID),
    dispenseScriptID varchar(20)   NOT NULL PRIMARY KEY,
    dispenseItemID   varchar(20)   NOT NULL,
    itemBarcode      varchar(20)   NULL,
    scriptNumber     varchar(20)   NOT NULL,
    ItemName         nvarchar(100) NOT NULL,
    DispensedDate    datetime      NOT NULL,
    Qty              int           NULL,
    pharmAmount      float         NOT NULL,
    costPrice        float         NOT NULL,  -- last invoice cost ex GST + GST amount of the stock row
    isDeferred       bit           NOT NULL,
    isDeleted        bit           NOT NULL,
    isOwing          bit           NOT NULL
);
GO
INSERT INTO zephyr.Patient (PatientID, FirstName, LastName, Address, Suburb, Postcode, dateOfBirth, custPhone) VALUES
    ('1001', N'Jane', N'Citizen', N'12 Harbour St', N'Sydney', '2000', '1970-03-14', '0291110001'),
    ('1002', N'Tom', N'Baker', N'5 Pier Rd', N'Manly', '2095', '1958-07-22', '0291110002'),
    ('1003', N'Mary', N'Jones', N'8 Hill Ave', N'Ryde', '2112', '1982-11-05', '0291110003'),
    ('1004', N'Peter', N'Smith', N'3 Bay Pde', N'Bondi', '2026', '1965-01-30', '0291110004'),
    ('1005', N'Peter', N'Smith', N'3 Bay Pde', N'Bondi', '2026', '1965-01-30', '0291110004'),
    ('1006', N'Carl', N'Quiet', N'1 Calm St', N'Parramatta', '2150', '1990-06-18', '0291110006'),
    ('1007', N'Olive', N'Old', N'2 Past Rd', N'Penrith', '2750', '1935-09-09', '0291110007'),
    ('1008', N'Marie', N'Jones', N'40 Other St', N'Ryde', '2112', '1979-04-27', '0291110008');
INSERT INTO zephyr.Script (PatientID, dispenseScriptID, dispenseItemID, itemBarcode, scriptNumber, ItemName, DispensedDate, Qty, pharmAmount, costPrice, isDeferred, isDeleted, isOwing) VALUES
    ('1001', '5001', '7101', '9399990071011', 'S5001', N'Amoxicillin 500mg capsules', '2026-02-10T10:30:00', 20, 12.50, 8.40, 0, 0, 0),
    ('1001', '5002', '7102', '9399990071028', 'S5002', N'Atorvastatin 40mg tablets', '2026-08-05T09:15:00', 30, 24.80, 15.20, 0, 0, 0),
    ('1001', '5003', '7103', '9399990071035', 'S5003', N'Metformin 500mg tablets', '2026-09-12T14:00:00', 100, 18.40, 12.10, 1, 0, 0),
    ('1001', '5004', '7104', '9399990071042', 'S5004', N'Salbutamol 100mcg inhaler', '2026-10-20T11:45:00', 1, 31.95, 21.50, 0, 0, 1),
    ('1001', '5005', '7105', '9399990071059', 'S5005', N'Insulin glargine 100U/mL pens', '2026-11-02T16:20:00', 5, 150.00, 96.00, 0, 0, 0),
    ('1001', '5006', '7106', '9399990071066', 'S5006', N'Paracetamol 500mg tablets', '2026-11-10T08:50:00', 100, 13.20, 8.58, 0, 0, 0),
    ('1002', '5101', '7107', '9399990071073', 'S5101', N'Omeprazole 20mg capsules', '2026-07-15T10:05:00', 30, 22.60, 13.60, 0, 0, 0),
    ('1002', '5102', '7101', '9399990071011', 'S5102', N'Amoxicillin 500mg capsules', '2026-10-01T13:30:00', 20, 12.50, 8.40, 0, 1, 0),
    ('1003', '5201', '7108', '9399990071080', 'S5201', N'Ramipril 5mg capsules', '2026-09-09T15:10:00', 30, 19.90, 12.10, 0, 0, 0),
    ('1006', '5601', '7109', '9399990071097', 'S5601', N'Sertraline 50mg tablets', '2026-08-08T09:40:00', 30, 27.35, 17.25, 0, 0, 0);
GO
IF USER_ID(N'melvazo') IS NULL
    CREATE USER melvazo FOR LOGIN melvazo;
ELSE
    ALTER USER melvazo WITH LOGIN = melvazo;  -- remaps a user left over from an earlier login
ALTER ROLE db_datareader ADD MEMBER melvazo;
GO

/* ========================== Part 2: corum, database Corum ========================== */
USE master;
GO
IF NOT EXISTS (SELECT 1 FROM sys.server_principals WHERE name = N'melvazo')
    CREATE LOGIN melvazo WITH PASSWORD = N'Disp3nse!', CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF;
ELSE
    ALTER LOGIN melvazo WITH PASSWORD = N'Disp3nse!';
GO
IF DB_ID(N'Corum') IS NULL
    CREATE DATABASE Corum;
GO
USE Corum;
GO
IF OBJECT_ID(N'dbo.Dispense', N'U') IS NOT NULL DROP TABLE dbo.Dispense;
IF OBJECT_ID(N'dbo.Person', N'U') IS NOT NULL DROP TABLE dbo.Person;
GO
CREATE TABLE dbo.Person (
    PersonID    varchar(20)   NOT NULL PRIMARY KEY,
    FirstName   nvarchar(50)  NOT NULL,
    LastName    nvarchar(50)  NOT NULL,
    Address     nvarchar(100) NOT NULL,
    Suburb      nvarchar(50)  NOT NULL,
    Postcode    varchar(10)   NOT NULL,
    DateOfBirth varchar(10)   NULL,      -- 'yyyy-MM-dd'
    Phone       varchar(20)   NULL
);
-- Corum keeps no deferred, deleted or owing flags, so only the scripts of dispense.json that are
-- none of those are rows here (5003, 5004 and 5102 are left out).
CREATE TABLE dbo.Dispense (
    DispenseID    varchar(20)   NOT NULL PRIMARY KEY,
    PersonID      varchar(20)   NOT NULL REFERENCES dbo.Person (PersonID),
    ScriptNumber  varchar(20)   NOT NULL,
    DrugCode      varchar(20)   NOT NULL,
    APN           varchar(20)   NULL,
    DrugName      nvarchar(100) NOT NULL,
    Quantity      int           NULL,
    Price         float         NOT NULL,
    DispensedDate datetime      NOT NULL
);
GO
INSERT INTO dbo.Person (PersonID, FirstName, LastName, Address, Suburb, Postcode, DateOfBirth, Phone) VALUES
    ('1001', N'Jane', N'Citizen', N'12 Harbour St', N'Sydney', '2000', '1970-03-14', '0291110001'),
    ('1002', N'Tom', N'Baker', N'5 Pier Rd', N'Manly', '2095', '1958-07-22', '0291110002'),
    ('1003', N'Mary', N'Jones', N'8 Hill Ave', N'Ryde', '2112', '1982-11-05', '0291110003'),
    ('1004', N'Peter', N'Smith', N'3 Bay Pde', N'Bondi', '2026', '1965-01-30', '0291110004'),
    ('1005', N'Peter', N'Smith', N'3 Bay Pde', N'Bondi', '2026', '1965-01-30', '0291110004'),
    ('1006', N'Carl', N'Quiet', N'1 Calm St', N'Parramatta', '2150', '1990-06-18', '0291110006'),
    ('1007', N'Olive', N'Old', N'2 Past Rd', N'Penrith', '2750', '1935-09-09', '0291110007'),
    ('1008', N'Marie', N'Jones', N'40 Other St', N'Ryde', '2112', '1979-04-27', '0291110008');
INSERT INTO dbo.Dispense (DispenseID, PersonID, ScriptNumber, DrugCode, APN, DrugName, Quantity, Price, DispensedDate) VALUES
    ('5001', '1001', 'S5001', '7101', '9399990071011', N'Amoxicillin 500mg capsules', 20, 12.50, '2026-02-10T10:30:00'),
    ('5002', '1001', 'S5002', '7102', '9399990071028', N'Atorvastatin 40mg tablets', 30, 24.80, '2026-08-05T09:15:00'),
    ('5005', '1001', 'S5005', '7105', '9399990071059', N'Insulin glargine 100U/mL pens', 5, 150.00, '2026-11-02T16:20:00'),
    ('5006', '1001', 'S5006', '7106', '9399990071066', N'Paracetamol 500mg tablets', 100, 13.20, '2026-11-10T08:50:00'),
    ('5101', '1002', 'S5101', '7107', '9399990071073', N'Omeprazole 20mg capsules', 30, 22.60, '2026-07-15T10:05:00'),
    ('5201', '1003', 'S5201', '7108', '9399990071080', N'Ramipril 5mg capsules', 30, 19.90, '2026-09-09T15:10:00'),
    ('5601', '1006', 'S5601', '7109', '9399990071097', N'Sertraline 50mg tablets', 30, 27.35, '2026-08-08T09:40:00');
GO
IF USER_ID(N'melvazo') IS NULL
    CREATE USER melvazo FOR LOGIN melvazo;
ELSE
    ALTER USER melvazo WITH LOGIN = melvazo;  -- remaps a user left over from an earlier login
ALTER ROLE db_datareader ADD MEMBER melvazo;
GO
