-- Seed for the SQL Server stand-in (README); SQL Server runs it too.
-- DYNSYS is the accounting system's system database; TWO is a company with Project Cost installed,
-- THREE a company without it.

create login [importer] with password = 'Imp0rt-Users!';
create login [ProjectCostCreateUsers_DYNSYS] with password = 'Session-Key-1';
go

create database [DYNSYS];
go
use [DYNSYS];
create user [importer] for login [importer];
alter role [db_owner] add member [importer];
create user [ProjectCostCreateUsers_DYNSYS] for login [ProjectCostCreateUsers_DYNSYS];
alter role [db_owner] add member [ProjectCostCreateUsers_DYNSYS];

create table dbo.SY00100 (SITENAME char(65) not null);
create table dbo.SY01500 (CMPANYID smallint not null, CMPNYNAM char(65) not null, INTERID char(5) not null, TESTCMPY tinyint not null);
create table dbo.SY01400 (USERID char(15) not null, USERNAME char(31) not null);
create table dbo.DB_Upgrade (db_name char(15) not null, PRODID smallint not null, db_verMajor smallint not null, db_verMinor smallint not null, db_verBuild int not null);
create table dbo.pc00010 (RegistrationXml varchar(max) not null);
create table dbo.pc00490 (zUserID char(15) not null, zUserDefaultType char(31) not null, zUserDefaultValue char(255) not null);
create table dbo.pc00990 (zDate datetime not null, zUserID char(15) not null, zCategory char(80) not null, zErrorValue int not null,
  zAssemblyFileVersion char(80) not null, zAssemblyReleaseDate char(80) not null, zErrorMessage varchar(max) not null);

insert into dbo.SY00100 (SITENAME) values ('Stand-in Site');
insert into dbo.SY01500 (CMPANYID, CMPNYNAM, INTERID, TESTCMPY) values (2, 'Fabrikam Projects', 'TWO', 1), (3, 'Contoso Trading', 'THREE', 0);
insert into dbo.SY01400 (USERID, USERNAME) values ('sa', 'System Administrator'), ('LESSONUSER1', 'Lesson User 1');
insert into dbo.DB_Upgrade (db_name, PRODID, db_verMajor, db_verMinor, db_verBuild) values
  ('DYNSYS', 0, 18, 4, 1361), ('TWO', 0, 18, 4, 1361), ('THREE', 0, 18, 4, 1361),
  ('DYNSYS', 3150, 18, 2, 10), ('TWO', 3150, 18, 2, 10);
insert into dbo.pc00010 (RegistrationXml) values ('<Registration><ProductName>Project Cost</ProductName></Registration>');
insert into dbo.pc00490 (zUserID, zUserDefaultType, zUserDefaultValue) values ('\SYSTEM\', 'WebSuite.Domain', 'STANDIN');
go

create database [TWO];
go
use [TWO];
create user [importer] for login [importer];
alter role [db_owner] add member [importer];
create user [ProjectCostCreateUsers_DYNSYS] for login [ProjectCostCreateUsers_DYNSYS];
alter role [db_owner] add member [ProjectCostCreateUsers_DYNSYS];

-- accounting system tables the user rows refer to
create table dbo.UPR00100 (EMPLOYID char(15) not null, DEPRTMNT char(7) not null);
create table dbo.UPR40300 (DEPRTMNT char(7) not null, DSCRIPTN char(31) not null);
create table dbo.UPR41200 (EMPLCLAS char(15) not null, DSCRIPTN char(31) not null);
create table dbo.PM00200 (VENDORID char(15) not null, VENDNAME char(65) not null);
create table dbo.TX00101 (TAXSCHID char(15) not null, TXSCHDSC char(31) not null);

-- Project Cost: users, their default pay codes, sub cost categories, pay codes, class rates, transactions
create table dbo.pc00400 (zUserID char(15) not null, zUserName char(31) not null, zPassword char(100) not null, zEmailAddress char(81) not null,
  zWindowsID char(101) not null, zGPUserID char(15) not null, zEmployeeID char(15) not null, zVendorID char(15) not null,
  zDepartmentID char(15) not null, zEmployeeClass char(15) not null, zPurchaseTaxClass char(15) not null,
  zAllowExpenseEntry tinyint not null, zAllowLaborRateEdit tinyint not null, zApprovalAllowed tinyint not null,
  zApprovalInvoiceAllowed tinyint not null, zApproverAllowRateEdit tinyint not null, zApproverBillingViewable tinyint not null,
  zApproverCostViewable tinyint not null, zExcludeUserFromPAL tinyint not null, zRateBillingUserViewable tinyint not null,
  zRateCostUserViewable tinyint not null, zUseClassLaborRates tinyint not null, zImpersonation smallint not null,
  zUseRates2FilterProjects tinyint not null);
create table dbo.pc00450 (zUserID char(15) not null, zPayCodeType smallint not null, zPayCode char(7) not null, zPayCodeSource smallint not null,
  zSubCostCategory smallint not null, zBillingRate decimal(19, 5) not null, zBillingRateOption smallint not null,
  zCostRate decimal(19, 5) not null, zCostRateOption smallint not null, zMarkupPercent decimal(19, 5) not null,
  zRateEffectiveDate datetime not null, zRatesEditable tinyint not null);
create table dbo.pc00920 (zSubCostCategoryNumber smallint not null, zSubCostCategory char(15) not null);
create table dbo.pc01400 (zPayCode char(7) not null, zPayCodeType smallint not null, zPayCodeSource smallint not null);
create table dbo.pc01410 (zPayCode char(7) not null, zEmployeeClass char(15) not null, zCostRate decimal(19, 5) not null);
create table dbo.pc30000 (zDocumentNumber char(21) not null, zUserID char(15) not null);

insert into dbo.UPR00100 (EMPLOYID, DEPRTMNT) values ('ACKE0001', 'ADMN'), ('BARR0001', 'SALE');
insert into dbo.UPR40300 (DEPRTMNT, DSCRIPTN) values ('ADMN', 'Administration'), ('SALE', 'Sales');
insert into dbo.UPR41200 (EMPLCLAS, DSCRIPTN) values ('CONSULT', 'Consultants'), ('STAFF', 'Staff');
insert into dbo.PM00200 (VENDORID, VENDNAME) values ('ACETRAVE0001', 'A Travel Company');
insert into dbo.TX00101 (TAXSCHID, TXSCHDSC) values ('P-N-TXB-%P*6', 'Purchases taxable');
insert into dbo.pc00920 (zSubCostCategoryNumber, zSubCostCategory) values (1, 'LABOR'), (2, 'TRAVEL');
-- zPayCodeType 1 time, 2 expense; zPayCodeSource 2 is Payroll
insert into dbo.pc01400 (zPayCode, zPayCodeType, zPayCodeSource) values ('HOUR', 1, 2), ('CONS', 1, 1), ('MILE', 2, 1);
insert into dbo.pc01410 (zPayCode, zEmployeeClass, zCostRate) values ('HOUR', 'STAFF', 45);
insert into dbo.pc30000 (zDocumentNumber, zUserID) values ('TS0001', 'ADMIN');
go

create database [THREE];
go
use [THREE];
create user [importer] for login [importer];
alter role [db_owner] add member [importer];
create table dbo.UPR40300 (DEPRTMNT char(7) not null, DSCRIPTN char(31) not null);
insert into dbo.UPR40300 (DEPRTMNT, DSCRIPTN) values ('ADMN', 'Administration');
go
