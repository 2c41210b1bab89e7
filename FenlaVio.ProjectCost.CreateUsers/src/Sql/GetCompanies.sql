-- Every company of every system database on the server (a system database holds SY01500), with its
-- Project Cost version ('' when not installed) and the checksums of the Project Cost tables it uses.
set nocount on;

if object_id('tempdb..#Company') is not null
  drop table #Company;

create table #Company (
  SystemDatabase sysname not null,
  CompanyDatabase sysname not null,
  CompanyId smallint not null,
  CompanyName varchar(65) not null,
  SiteName varchar(65) not null,
  ProjectCostVersion varchar(20) not null,
  Checksum_pc00400 decimal(10, 0) not null,
  Checksum_pc00450 decimal(10, 0) not null,
  Checksum_pc00920 decimal(10, 0) not null,
  Checksum_pc01400 decimal(10, 0) not null,
  Checksum_pc01410 decimal(10, 0) not null);

declare @sql nvarchar(max) = N'';

select @sql = @sql
  + N'insert into #Company (SystemDatabase, CompanyDatabase, CompanyId, CompanyName, SiteName, ProjectCostVersion, Checksum_pc00400, Checksum_pc00450, Checksum_pc00920, Checksum_pc01400, Checksum_pc01410) '
  + N'select ' + quotename(name, '''') + N', rtrim(INTERID), CMPANYID, rtrim(CMPNYNAM), isnull((select top 1 rtrim(SITENAME) from ' + quotename(name) + N'.dbo.SY00100), ''''), '''', 0, 0, 0, 0, 0 '
  + N'from ' + quotename(name) + N'.dbo.SY01500 where db_id(rtrim(INTERID)) is not null; '
from sys.databases
where object_id(quotename(name) + N'.dbo.SY01500', 'U') is not null;

exec (@sql);

declare @template nvarchar(max) = N'update #Company set
  ProjectCostVersion = isnull((select top 1 convert(varchar(5), db_verMajor) + ''.'' + convert(varchar(5), db_verMinor) + ''.'' + convert(varchar(10), db_verBuild)
    from {SYSTEMDB}.dbo.DB_Upgrade where db_name = {COMPANYNAME} and PRODID = 3150), ''''),
  Checksum_pc00400 = isnull((select checksum_agg(binary_checksum(name, system_type_id, max_length, precision, scale)) from {COMPANYDB}.sys.columns where object_id = object_id(N''{COMPANYDB}.dbo.pc00400'')), 0),
  Checksum_pc00450 = isnull((select checksum_agg(binary_checksum(name, system_type_id, max_length, precision, scale)) from {COMPANYDB}.sys.columns where object_id = object_id(N''{COMPANYDB}.dbo.pc00450'')), 0),
  Checksum_pc00920 = isnull((select checksum_agg(binary_checksum(name, system_type_id, max_length, precision, scale)) from {COMPANYDB}.sys.columns where object_id = object_id(N''{COMPANYDB}.dbo.pc00920'')), 0),
  Checksum_pc01400 = isnull((select checksum_agg(binary_checksum(name, system_type_id, max_length, precision, scale)) from {COMPANYDB}.sys.columns where object_id = object_id(N''{COMPANYDB}.dbo.pc01400'')), 0),
  Checksum_pc01410 = isnull((select checksum_agg(binary_checksum(name, system_type_id, max_length, precision, scale)) from {COMPANYDB}.sys.columns where object_id = object_id(N''{COMPANYDB}.dbo.pc01410'')), 0)
where SystemDatabase = {SYSTEMNAME} and CompanyDatabase = {COMPANYNAME};
';

set @sql = N'';
select @sql = @sql + replace(replace(replace(replace(@template,
    N'{SYSTEMDB}', quotename(SystemDatabase)),
    N'{COMPANYDB}', quotename(CompanyDatabase)),
    N'{SYSTEMNAME}', quotename(SystemDatabase, '''')),
    N'{COMPANYNAME}', quotename(CompanyDatabase, ''''))
from #Company;

exec (@sql);

select CompanyDatabase, CompanyId, CompanyName, ProjectCostVersion, SiteName, SystemDatabase,
  Checksum_pc00400, Checksum_pc00450, Checksum_pc00920, Checksum_pc01400, Checksum_pc01410
from #Company
order by SystemDatabase, CompanyId;

drop table #Company;
