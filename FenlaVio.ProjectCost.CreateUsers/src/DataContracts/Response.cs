namespace FenlaVio.ProjectCost.CreateUsers.DataContracts
{
	using System.Runtime.Serialization;

	/// <summary>
	/// The outcome of a call: success, or failure with a message.
	/// </summary>
	[DataContract(Namespace = WcfNamespaces.DataContractNamespace)]
	public class Response
	{
		public Response()
		{
			Success = true;
		}

		public Response(string message)
		{
			Success = false;
			Message = message;
		}

		[DataMember]
		public string Message { get; set; }

		[DataMember]
		public bool Success { get; set; }
	}
}
