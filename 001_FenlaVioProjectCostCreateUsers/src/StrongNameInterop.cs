namespace FenlaVio.ProjectCost.CreateUsers
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// The runtime's ICLRStrongName interface; the twenty methods before
	/// StrongNameSignatureVerificationEx in its table are left as a gap, as they are not called.
	/// </summary>
	[ComImport]
	[Guid("9FD93CCF-3280-4391-B3A9-96E1CDE77C8D")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IClrStrongName
	{
		void _VtblGap1_20();

		[PreserveSig]
		int StrongNameSignatureVerificationEx([MarshalAs(UnmanagedType.LPWStr)] string filePath, [MarshalAs(UnmanagedType.I1)] bool forceVerification, [MarshalAs(UnmanagedType.I1)] out bool wasVerified);
	}
}
