/// <summary>
/// Holds the XML namespace strings for the service contract and the data contracts.
/// </summary>
internal static class WcfNamespaces
{
    public const string ServiceNamespace = "http://projectcost.example/ProjectCost/CreateUsers/Service/2014/09";
    public const string DataContractNamespace = "http://projectcost.example/ProjectCost/CreateUsers/Types/2014/09";
}
