// Stand-in for the maker's FenlaVio.Common library, which cannot be had: only what CreateUsers calls.
// The licence check is not rebuilt: VerifyRegistration always refuses.
namespace FenlaVio.Common.Registration
{
    using System;

    /// <summary>
    /// Verifies a signed registration. This stand-in has no key to verify with, so no registration
    /// is ever valid.
    /// </summary>
    public class VerifyRegistration
    {
        public VerifyRegistration(string registrationXml, Type registrationType)
        {
        }

        public bool IsValid
        {
            get { return false; }
        }

        public object RegistrationObject
        {
            get { return null; }
        }
    }
}

namespace FenlaVio.Common.Registration.Version2
{
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A product's registration, as the signed XML holds it.
    /// </summary>
    public class RegistrationNode
    {
        public DateTime? ExpirationDate { get; set; }

        public string ProductName { get; set; }

        public Collection<string> RegisteredModules { get; } = new Collection<string>();

        public string SiteName { get; set; }

        public int VersionMajor { get; set; }

        public int VersionMinor { get; set; }
    }
}
