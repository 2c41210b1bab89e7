/*
 * Holds the values needed to create one Project Cost user: identifiers and contact details,
 * permission and rate-visibility flags, and default time and expense pay codes with their rates
 * and effective dates. It is a plain mutable object with no checks of its own.
 * ImportDataAccess.CreateUser accepts an IImportUser only when it is this concrete type and hands
 * it to the data layer, whose errors refer back to these properties by name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using FenlaVio.ProjectCost.UserImport;

namespace FenlaVio.ProjectCost.CreateUsers.UserImport
{
    /// <summary>
    /// Implements a data type that can be used to create a Project Cost user.
    /// </summary>
    public class CreateUserRequest : IUser, IImportUser
    {
        /// <summary>
        /// Every bool property defaults to false, so a flag the caller never sets is passed on as
        /// off.
        /// </summary>
        public bool AllowExpenseEntry { get; set; }

        public bool AllowLaborRateEdit { get; set; }

        public bool ApprovalAllowed { get; set; }

        public bool ApprovalInvoiceAllowed { get; set; }

        public bool ApproverAllowRateEdit { get; set; }

        public bool ApproverBillingViewable { get; set; }

        public bool ApproverCostViewable { get; set; }

        public bool CanBeImpersonated { get; set; }

        public bool CanImpersonateOthers { get; set; }

        public string DefaultExpensePayCode { get; set; }

        /// <summary>
        /// Decimal rates default to 0 when not set, so an unset rate is passed on as zero.
        /// </summary>
        public decimal DefaultExpensePayCodeBillingRate { get; set; }

        public bool DefaultExpensePayCodeBillingRateUseMarkup { get; set; }

        public decimal DefaultExpensePayCodeCostRate { get; set; }

        public decimal DefaultExpensePayCodeMarkupPercent { get; set; }

        /// <summary>
        /// An unset effective date stays at DateTime.MinValue, the default for DateTime.
        /// </summary>
        public DateTime DefaultExpensePayCodeRateEffectiveDate { get; set; }

        public bool DefaultExpensePayCodeRatesEditable { get; set; }

        public string DefaultExpenseSubCostCategory { get; set; }

        public string DefaultTimePayCode { get; set; }

        public decimal DefaultTimePayCodeBillingRate { get; set; }

        public bool DefaultTimePayCodeBillingRateUseMarkup { get; set; }

        public decimal DefaultTimePayCodeCostRate { get; set; }

        public bool DefaultTimePayCodeCostRateDefaultFromUPR { get; set; }

        public decimal DefaultTimePayCodeMarkupPercent { get; set; }

        public DateTime DefaultTimePayCodeRateEffectiveDate { get; set; }

        public bool DefaultTimePayCodeRatesEditable { get; set; }

        public string DefaultTimeSubCostCategory { get; set; }

        /// <summary>
        /// String properties default to null; nothing here trims them or limits their length.
        /// </summary>
        public string DepartmentId { get; set; }

        public string EmailAddress { get; set; }

        public string EmployeeClass { get; set; }

        public string EmployeeId { get; set; }

        public bool ExcludeUserFromPal { get; set; }

        public string GPUserId { get; set; }

        public string PurchaseTaxClass { get; set; }

        public bool RateBillingUserViewable { get; set; }

        public bool RateCostUserViewable { get; set; }

        public bool UseClassLaborRates { get; set; }

        public bool UseRatesToFilterProjects { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public string UserPassword { get; set; }

        public string VendorId { get; set; }

        public string WindowsAccountName { get; set; }
    }
}
