-- The Project Cost version installed in the system database and its signed registration.
set nocount on;

select top 1
  u.db_verMajor as VersionMajor,
  u.db_verMinor as VersionMinor,
  isnull((select top 1 r.RegistrationXml from [DYNAMICS].dbo.pc00010 r), '') as RegistrationXml
from [DYNAMICS].dbo.DB_Upgrade u
where u.db_name = db_name() and u.PRODID = 3150;
