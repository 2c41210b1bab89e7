-- The accounting system's site name and major version, read from its system database.
set nocount on;

select top 1
  rtrim(s.SITENAME) as SiteName,
  isnull((select top 1 u.db_verMajor from [DYNAMICS].dbo.DB_Upgrade u where u.db_name = db_name() and u.PRODID = 0), 0) as VersionMajor
from [DYNAMICS].dbo.SY00100 s;
