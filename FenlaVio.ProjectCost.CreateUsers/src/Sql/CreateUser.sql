-- Creates the user, or updates it when the user id exists, with its time (type 1) and expense
-- (type 2) default pay codes. Returns one value: an error message, or '' on success.
-- For the pc00400 with zImpersonation and zUseRates2FilterProjects.
set nocount on;

if exists (select * from dbo.pc00400 where zUserID = @UserID)
begin
  update dbo.pc00400 set
    zUserName = @UserName,
    zPassword = @UserPassword,
    zEmailAddress = isnull(@EmailAddress, ''),
    zWindowsID = isnull(@WindowsID, ''),
    zGPUserID = isnull(@GPUserID, ''),
    zEmployeeID = isnull(@EmployeeID, ''),
    zVendorID = isnull(@VendorID, ''),
    zDepartmentID = isnull(@DepartmentID, ''),
    zEmployeeClass = isnull(@EmployeeClass, ''),
    zPurchaseTaxClass = isnull(@PurchaseTaxClass, ''),
    zAllowExpenseEntry = @AllowExpenseEntry,
    zAllowLaborRateEdit = @AllowLaborRateEdit,
    zApprovalAllowed = @ApprovalAllowed,
    zApprovalInvoiceAllowed = @ApprovalInvoiceAllowed,
    zApproverAllowRateEdit = @ApproverAllowRateEdit,
    zApproverBillingViewable = @ApproverBillingViewable,
    zApproverCostViewable = @ApproverCostViewable,
    zExcludeUserFromPAL = @ExcludeUserFromPAL,
    zRateBillingUserViewable = @RateBillingUserViewable,
    zRateCostUserViewable = @RateCostUserViewable,
    zUseClassLaborRates = @UseClassLaborRates,
    zImpersonation = @Impersonation,
    zUseRates2FilterProjects = @UseRatesToFilterProjects
  where zUserID = @UserID;

  delete from dbo.pc00450 where zUserID = @UserID;
end
else
  insert into dbo.pc00400 (zUserID, zUserName, zPassword, zEmailAddress, zWindowsID, zGPUserID, zEmployeeID, zVendorID,
    zDepartmentID, zEmployeeClass, zPurchaseTaxClass, zAllowExpenseEntry, zAllowLaborRateEdit, zApprovalAllowed,
    zApprovalInvoiceAllowed, zApproverAllowRateEdit, zApproverBillingViewable, zApproverCostViewable, zExcludeUserFromPAL,
    zRateBillingUserViewable, zRateCostUserViewable, zUseClassLaborRates, zImpersonation, zUseRates2FilterProjects)
  values (@UserID, @UserName, @UserPassword, isnull(@EmailAddress, ''), isnull(@WindowsID, ''), isnull(@GPUserID, ''),
    isnull(@EmployeeID, ''), isnull(@VendorID, ''), isnull(@DepartmentID, ''), isnull(@EmployeeClass, ''),
    isnull(@PurchaseTaxClass, ''), @AllowExpenseEntry, @AllowLaborRateEdit, @ApprovalAllowed, @ApprovalInvoiceAllowed,
    @ApproverAllowRateEdit, @ApproverBillingViewable, @ApproverCostViewable, @ExcludeUserFromPAL, @RateBillingUserViewable,
    @RateCostUserViewable, @UseClassLaborRates, @Impersonation, @UseRatesToFilterProjects);

insert into dbo.pc00450 (zUserID, zPayCodeType, zPayCode, zPayCodeSource, zSubCostCategory, zBillingRate, zBillingRateOption,
  zCostRate, zCostRateOption, zMarkupPercent, zRateEffectiveDate, zRatesEditable)
values
  (@UserID, 1, isnull(@DefaultTimePayCode, ''), @DefaultTimePayCodeSource, @DefaultTimeSubCostCategory, @DefaultTimePayCodeBillingRate,
    @DefaultTimePayCodeBillingRateOption, @DefaultTimePayCodeCostRate, @DefaultTimePayCodeCostRateOption, @DefaultTimePayCodeMarkupPercent,
    @DefaultTimePayCodeRateEffectiveDate, @DefaultTimePayCodeRatesEditable),
  (@UserID, 2, isnull(@DefaultExpensePayCode, ''), @DefaultExpensePayCodeSource, @DefaultExpenseSubCostCategory, @DefaultExpensePayCodeBillingRate,
    @DefaultExpensePayCodeBillingRateOption, @DefaultExpensePayCodeCostRate, @DefaultExpensePayCodeCostRateOption, @DefaultExpensePayCodeMarkupPercent,
    @DefaultExpensePayCodeRateEffectiveDate, @DefaultExpensePayCodeRatesEditable);

select cast('' as varchar(255)) as ErrorMessage;
