/*
 * Returns the outcome of CreateUser. The parameterless constructor marks success through Response,
 * the message constructor marks a failure, and the collection constructor marks a validation
 * failure with per-field errors.
 */
namespace FenlaVio.ProjectCost.CreateUsers.DataContracts
{
	using System.Collections.ObjectModel;
	using System.Runtime.Serialization;

	[DataContract(Namespace = WcfNamespaces.DataContractNamespace)]
	public class CreateUserResponse : Response
	{
		public CreateUserResponse()
		{
		}

		public CreateUserResponse(string message)
			: base(message)
		{
		}

		/// <summary>
		/// A failed validation, with one error per field.
		/// </summary>
		public CreateUserResponse(Collection<CreateUserError> errors)
			: base("Validate failed")
		{
			Errors = errors;
		}

		[DataMember]
		public Collection<CreateUserError> Errors { get; set; }
	}
}
