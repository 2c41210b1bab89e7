-- Checks a user's references against the company and the system database. Without Project Cost
-- in the company it sets @ErrorMessage and returns no rows; otherwise it returns one row with each
-- value as stored, the pay code sources, the sub cost category numbers and one error per field
-- ('' when the field is good).
set nocount on;

if object_id('dbo.pc00400', 'U') is null or object_id('dbo.pc00450', 'U') is null
  or object_id('dbo.pc00920', 'U') is null or object_id('dbo.pc01400', 'U') is null
begin
  set @ErrorMessage = 'Project Cost is not installed in company ' + db_name();
  return;
end;

declare @DefaultExpensePayCodeError varchar(255) = '';
declare @DefaultExpenseSubCostCategoryError varchar(255) = '';
declare @DefaultTimePayCodeError varchar(255) = '';
declare @DefaultTimeSubCostCategoryError varchar(255) = '';
declare @DepartmentIDError varchar(255) = '';
declare @EmployeeClassError varchar(255) = '';
declare @EmployeeIDError varchar(255) = '';
declare @GPUserIDError varchar(255) = '';
declare @PurchaseTaxClassError varchar(255) = '';
declare @VendorIDError varchar(255) = '';
declare @WindowsIDError varchar(255) = '';
declare @DefaultExpensePayCodeSource smallint = 0;
declare @DefaultExpenseSubCostCategoryNumber smallint = 0;
declare @DefaultTimePayCodeSource smallint = 0;
declare @DefaultTimeSubCostCategoryNumber smallint = 0;

-- pay codes: type 1 is time, type 2 is expense
if isnull(@DefaultExpensePayCode, '') <> ''
begin
  if exists (select * from dbo.pc01400 where zPayCode = @DefaultExpensePayCode and zPayCodeType = 2)
    select @DefaultExpensePayCode = rtrim(zPayCode), @DefaultExpensePayCodeSource = zPayCodeSource
    from dbo.pc01400 where zPayCode = @DefaultExpensePayCode and zPayCodeType = 2;
  else
    set @DefaultExpensePayCodeError = 'Invalid';
end;

if isnull(@DefaultTimePayCode, '') <> ''
begin
  if exists (select * from dbo.pc01400 where zPayCode = @DefaultTimePayCode and zPayCodeType = 1)
    select @DefaultTimePayCode = rtrim(zPayCode), @DefaultTimePayCodeSource = zPayCodeSource
    from dbo.pc01400 where zPayCode = @DefaultTimePayCode and zPayCodeType = 1;
  else
    set @DefaultTimePayCodeError = 'Invalid';
end;

if isnull(@DefaultExpenseSubCostCategory, '') <> ''
begin
  if exists (select * from dbo.pc00920 where zSubCostCategory = @DefaultExpenseSubCostCategory)
    select @DefaultExpenseSubCostCategory = rtrim(zSubCostCategory), @DefaultExpenseSubCostCategoryNumber = zSubCostCategoryNumber
    from dbo.pc00920 where zSubCostCategory = @DefaultExpenseSubCostCategory;
  else
    set @DefaultExpenseSubCostCategoryError = 'Invalid';
end;

if isnull(@DefaultTimeSubCostCategory, '') <> ''
begin
  if exists (select * from dbo.pc00920 where zSubCostCategory = @DefaultTimeSubCostCategory)
    select @DefaultTimeSubCostCategory = rtrim(zSubCostCategory), @DefaultTimeSubCostCategoryNumber = zSubCostCategoryNumber
    from dbo.pc00920 where zSubCostCategory = @DefaultTimeSubCostCategory;
  else
    set @DefaultTimeSubCostCategoryError = 'Invalid';
end;

if isnull(@DepartmentID, '') <> ''
begin
  if exists (select * from dbo.UPR40300 where DEPRTMNT = @DepartmentID)
    select @DepartmentID = rtrim(DEPRTMNT) from dbo.UPR40300 where DEPRTMNT = @DepartmentID;
  else
    set @DepartmentIDError = 'Invalid';
end;

if isnull(@EmployeeClass, '') <> ''
begin
  if exists (select * from dbo.UPR41200 where EMPLCLAS = @EmployeeClass)
    select @EmployeeClass = rtrim(EMPLCLAS) from dbo.UPR41200 where EMPLCLAS = @EmployeeClass;
  else
    set @EmployeeClassError = 'Invalid';
end;

if isnull(@EmployeeID, '') <> ''
begin
  if exists (select * from dbo.UPR00100 where EMPLOYID = @EmployeeID)
    select @EmployeeID = rtrim(EMPLOYID) from dbo.UPR00100 where EMPLOYID = @EmployeeID;
  else
    set @EmployeeIDError = 'Invalid';
end;

if isnull(@GPUserID, '') <> ''
begin
  if exists (select * from [DYNAMICS].dbo.SY01400 where USERID = @GPUserID)
    select @GPUserID = rtrim(USERID) from [DYNAMICS].dbo.SY01400 where USERID = @GPUserID;
  else
    set @GPUserIDError = 'Invalid';
end;

if isnull(@PurchaseTaxClass, '') <> ''
begin
  if exists (select * from dbo.TX00101 where TAXSCHID = @PurchaseTaxClass)
    select @PurchaseTaxClass = rtrim(TAXSCHID) from dbo.TX00101 where TAXSCHID = @PurchaseTaxClass;
  else
    set @PurchaseTaxClassError = 'Invalid';
end;

if isnull(@VendorID, '') <> ''
begin
  if exists (select * from dbo.PM00200 where VENDORID = @VendorID)
    select @VendorID = rtrim(VENDORID) from dbo.PM00200 where VENDORID = @VendorID;
  else
    set @VendorIDError = 'Invalid';
end;

if isnull(@WindowsID, '') <> '' and exists (select * from dbo.pc00400 where zWindowsID = @WindowsID and zUserID <> isnull(@UserID, ''))
  set @WindowsIDError = 'Already assigned to another user';

select
  isnull(@DefaultExpensePayCode, '') as DefaultExpensePayCode,
  isnull(@DefaultExpenseSubCostCategory, '') as DefaultExpenseSubCostCategory,
  isnull(@DefaultTimePayCode, '') as DefaultTimePayCode,
  isnull(@DefaultTimeSubCostCategory, '') as DefaultTimeSubCostCategory,
  isnull(@DepartmentID, '') as DepartmentID,
  isnull(@EmployeeClass, '') as EmployeeClass,
  isnull(@EmployeeID, '') as EmployeeID,
  isnull(@GPUserID, '') as GPUserID,
  isnull(@PurchaseTaxClass, '') as PurchaseTaxClass,
  isnull(@VendorID, '') as VendorID,
  @DefaultExpensePayCodeSource as DefaultExpensePayCodeSource,
  @DefaultExpenseSubCostCategoryNumber as DefaultExpenseSubCostCategoryNumber,
  @DefaultTimePayCodeSource as DefaultTimePayCodeSource,
  @DefaultTimeSubCostCategoryNumber as DefaultTimeSubCostCategoryNumber,
  @DefaultExpensePayCodeError as DefaultExpensePayCodeError,
  @DefaultExpenseSubCostCategoryError as DefaultExpenseSubCostCategoryError,
  @DefaultTimePayCodeError as DefaultTimePayCodeError,
  @DefaultTimeSubCostCategoryError as DefaultTimeSubCostCategoryError,
  @DepartmentIDError as DepartmentIDError,
  @EmployeeClassError as EmployeeClassError,
  @EmployeeIDError as EmployeeIDError,
  @GPUserIDError as GPUserIDError,
  @PurchaseTaxClassError as PurchaseTaxClassError,
  @VendorIDError as VendorIDError,
  @WindowsIDError as WindowsIDError;
