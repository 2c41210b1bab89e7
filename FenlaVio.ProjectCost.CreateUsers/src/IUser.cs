/*
 * Lists the user's properties as read-write members, so the WCF request and the import tool's
 * request can both go to the same creation code. The members fall into three groups: permission
 * flags, default expense and time pay code settings with their rates, and identity fields such as
 * ids, names, password and accounts.
 */
namespace FenlaVio.ProjectCost.CreateUsers
{
	using System;

	/// <summary>
	/// The user that <see cref="DataAccess.CreateUser"/> validates and creates; both the service's and
	/// the import tool's request implement it.
	/// </summary>
	public interface IUser
	{
		bool AllowExpenseEntry { get; set; }
		bool AllowLaborRateEdit { get; set; }
		bool ApprovalAllowed { get; set; }
		bool ApprovalInvoiceAllowed { get; set; }
		bool ApproverAllowRateEdit { get; set; }
		bool ApproverBillingViewable { get; set; }
		bool ApproverCostViewable { get; set; }
		bool CanBeImpersonated { get; set; }
		bool CanImpersonateOthers { get; set; }
		/// <summary>
		/// The expense and time pay code groups mirror each other: a code, billing and cost rates,
		/// a markup flag and percent, an effective date, an editable flag and a sub cost category.
		/// </summary>
		string DefaultExpensePayCode { get; set; }
		decimal DefaultExpensePayCodeBillingRate { get; set; }
		bool DefaultExpensePayCodeBillingRateUseMarkup { get; set; }
		decimal DefaultExpensePayCodeCostRate { get; set; }
		decimal DefaultExpensePayCodeMarkupPercent { get; set; }
		DateTime DefaultExpensePayCodeRateEffectiveDate { get; set; }
		bool DefaultExpensePayCodeRatesEditable { get; set; }
		string DefaultExpenseSubCostCategory { get; set; }
		string DefaultTimePayCode { get; set; }
		decimal DefaultTimePayCodeBillingRate { get; set; }
		bool DefaultTimePayCodeBillingRateUseMarkup { get; set; }
		decimal DefaultTimePayCodeCostRate { get; set; }
		/// <summary>
		/// This flag is in the time group only; the expense group has no counterpart.
		/// </summary>
		bool DefaultTimePayCodeCostRateDefaultFromUPR { get; set; }
		decimal DefaultTimePayCodeMarkupPercent { get; set; }
		DateTime DefaultTimePayCodeRateEffectiveDate { get; set; }
		bool DefaultTimePayCodeRatesEditable { get; set; }
		string DefaultTimeSubCostCategory { get; set; }
		string DepartmentId { get; set; }
		string EmailAddress { get; set; }
		string EmployeeClass { get; set; }
		string EmployeeId { get; set; }
		bool ExcludeUserFromPal { get; set; }
		string GPUserId { get; set; }
		string PurchaseTaxClass { get; set; }
		bool RateBillingUserViewable { get; set; }
		bool RateCostUserViewable { get; set; }
		bool UseClassLaborRates { get; set; }
		bool UseRatesToFilterProjects { get; set; }
		string UserId { get; set; }
		string UserName { get; set; }
		string UserPassword { get; set; }
		string VendorId { get; set; }
		string WindowsAccountName { get; set; }
	}
}
