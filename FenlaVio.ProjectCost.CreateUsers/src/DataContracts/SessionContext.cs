namespace FenlaVio.ProjectCost.CreateUsers.DataContracts
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Who calls: the company database to work in, and the key that is the service login's password.
	/// </summary>
	[DataContract(Namespace = WcfNamespaces.DataContractNamespace)]
	public class SessionContext
	{
		[DataMember]
		public string CompanyId { get; set; }

		[DataMember]
		public string Key { get; set; }
	}
}
