/*
 * Declares a single WCF operation: one CreateUserRequest goes in, and one CreateUserResponse comes
 * out with success or errors.
 */
namespace FenlaVio.ProjectCost.CreateUsers
{
	using System.ServiceModel;

	[ServiceContract(Namespace = WcfNamespaces.ServiceNamespace)]
	public interface ICreateUsersService
	{
		[OperationContract]
		DataContracts.CreateUserResponse CreateUser(DataContracts.CreateUserRequest createUserRequest);
	}
}
