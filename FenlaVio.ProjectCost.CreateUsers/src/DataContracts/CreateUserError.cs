/*
 * Carries one failed check of a user request back to the WCF caller: the property that failed, the
 * value it had, and the reason, all serialized as data members.
 */
namespace FenlaVio.ProjectCost.CreateUsers.DataContracts
{
	using System.Runtime.Serialization;

	[DataContract(Namespace = WcfNamespaces.DataContractNamespace)]
	public class CreateUserError
	{
		public CreateUserError(string propertyName, string propertyValue, string errorMessage)
		{
			PropertyName = propertyName;
			PropertyValue = propertyValue;
			ErrorMessage = errorMessage;
		}

		[DataMember]
		public string ErrorMessage { get; set; }

		[DataMember]
		public string PropertyName { get; set; }

		[DataMember]
		public string PropertyValue { get; set; }
	}
}
