/*
 * Carries every IUser property over WCF, plus the caller's SessionContext, so the service can hand
 * the whole request on as the user to validate and create. Each member is a plain data member with
 * no checks of its own. Any rule on the values is applied by the code that reads the request.
 */
namespace FenlaVio.ProjectCost.CreateUsers.DataContracts
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// The service's request to create or update one user in the session's company.
	/// </summary>
	[DataContract(Namespace = WcfNamespaces.DataContractNamespace)]
	public class CreateUserRequest : IUser
	{
		/// <summary>
		/// SessionContext is the only member outside IUser; it travels with the user data but is
		/// not part of the user.
		/// </summary>
		[DataMember]
		public SessionContext SessionContext { get; set; }

		[DataMember]
		public bool AllowExpenseEntry { get; set; }

		[DataMember]
		public bool AllowLaborRateEdit { get; set; }

		[DataMember]
		public bool ApprovalAllowed { get; set; }

		[DataMember]
		public bool ApprovalInvoiceAllowed { get; set; }

		[DataMember]
		public bool ApproverAllowRateEdit { get; set; }

		[DataMember]
		public bool ApproverBillingViewable { get; set; }

		[DataMember]
		public bool ApproverCostViewable { get; set; }

		[DataMember]
		public bool CanBeImpersonated { get; set; }

		[DataMember]
		public bool CanImpersonateOthers { get; set; }

		/// <summary>
		/// String members that the caller leaves out arrive as null, not as empty strings.
		/// </summary>
		[DataMember]
		public string DefaultExpensePayCode { get; set; }

		/// <summary>
		/// A rate that the caller leaves out deserializes as 0, which cannot be told apart from a
		/// rate that was sent as 0.
		/// </summary>
		[DataMember]
		public decimal DefaultExpensePayCodeBillingRate { get; set; }

		[DataMember]
		public bool DefaultExpensePayCodeBillingRateUseMarkup { get; set; }

		[DataMember]
		public decimal DefaultExpensePayCodeCostRate { get; set; }

		[DataMember]
		public decimal DefaultExpensePayCodeMarkupPercent { get; set; }

		/// <summary>
		/// A date that the caller leaves out stays DateTime.MinValue, because these properties have
		/// no initializer.
		/// </summary>
		[DataMember]
		public DateTime DefaultExpensePayCodeRateEffectiveDate { get; set; }

		[DataMember]
		public bool DefaultExpensePayCodeRatesEditable { get; set; }

		[DataMember]
		public string DefaultExpenseSubCostCategory { get; set; }

		[DataMember]
		public string DefaultTimePayCode { get; set; }

		[DataMember]
		public decimal DefaultTimePayCodeBillingRate { get; set; }

		[DataMember]
		public bool DefaultTimePayCodeBillingRateUseMarkup { get; set; }

		[DataMember]
		public decimal DefaultTimePayCodeCostRate { get; set; }

		/// <summary>
		/// Only the time pay code has this flag; the expense pay code has no matching member.
		/// </summary>
		[DataMember]
		public bool DefaultTimePayCodeCostRateDefaultFromUPR { get; set; }

		[DataMember]
		public decimal DefaultTimePayCodeMarkupPercent { get; set; }

		[DataMember]
		public DateTime DefaultTimePayCodeRateEffectiveDate { get; set; }

		[DataMember]
		public bool DefaultTimePayCodeRatesEditable { get; set; }

		[DataMember]
		public string DefaultTimeSubCostCategory { get; set; }

		[DataMember]
		public string DepartmentId { get; set; }

		[DataMember]
		public string EmailAddress { get; set; }

		[DataMember]
		public string EmployeeClass { get; set; }

		[DataMember]
		public string EmployeeId { get; set; }

		[DataMember]
		public bool ExcludeUserFromPal { get; set; }

		[DataMember]
		public string GPUserId { get; set; }

		[DataMember]
		public string PurchaseTaxClass { get; set; }

		[DataMember]
		public bool RateBillingUserViewable { get; set; }

		[DataMember]
		public bool RateCostUserViewable { get; set; }

		[DataMember]
		public bool UseClassLaborRates { get; set; }

		[DataMember]
		public bool UseRatesToFilterProjects { get; set; }

		[DataMember]
		public string UserId { get; set; }

		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string UserPassword { get; set; }

		[DataMember]
		public string VendorId { get; set; }

		[DataMember]
		public string WindowsAccountName { get; set; }
	}
}
