/*
 * Accepts an assembly only when its strong-name signature verifies and its public key matches a
 * given key, by default the executing assembly's key. Signature checking goes through the
 * runtime's strong-name COM interface, which reads the assembly file at its Location.
 */
namespace FenlaVio.ProjectCost.CreateUsers
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.InteropServices;

	internal static class StrongName
	{
		public static bool ValidatePublicKey(Assembly assembly)
		{
			return ValidatePublicKey(assembly, Assembly.GetExecutingAssembly().GetName().GetPublicKey());
		}

		public static bool ValidatePublicKey(Assembly assembly, byte[] publicKey)
		{
			// The signature is checked first, and the keys are then compared byte for byte.
			return ValidateStrongName(assembly) && assembly.GetName().GetPublicKey().SequenceEqual(publicKey);
		}

		[SuppressMessage("Microsoft.Security", "CA5139:MarkVerifiableCodeCorrectly", Justification = "Strong name signature should be validated at run time.")]
		private static bool ValidateStrongName(Assembly assembly)
		{
			bool strongNameSignatureNotVerified;
			var runtimeInterface = (IClrStrongName)RuntimeEnvironment.GetRuntimeInterfaceAsObject(Guid.Parse("B79B0ACD-F5CD-409b-B5A5-A16244610B92"), Guid.Parse("9FD93CCF-3280-4391-B3A9-96E1CDE77C8D"));

			// Passing true forces verification even where the machine is set to skip it. A zero
			// HRESULT counts as success, and the out flag is ignored.
			return (runtimeInterface.StrongNameSignatureVerificationEx(assembly.Location, true, out strongNameSignatureNotVerified) == 0);
		}
	}
}
