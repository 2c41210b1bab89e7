-- For the current company: whether it is a test company, the server's date and how many
-- Project Cost transactions it holds.
set nocount on;

set @IsTestCompany = 0;
select @IsTestCompany = case when c.TESTCMPY = 1 then 1 else 0 end
from [DYNAMICS].dbo.SY01500 c
where c.INTERID = db_name();

set @ServerDate = convert(date, getdate());

if object_id('dbo.pc30000', 'U') is not null
  set @TransactionCount = (select count(*) from dbo.pc30000);
else
  set @TransactionCount = 0;
