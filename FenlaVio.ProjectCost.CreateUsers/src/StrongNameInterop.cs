/*
 * Declares the COM interface through which managed code calls the runtime's strong-name functions,
 * such as signature checks on an assembly file. The interface is IUnknown-based and ComImport, so
 * each method maps to a vtable slot by its position. The declaration order, not the names, decides
 * which native function runs. PreserveSig makes every method return the raw HRESULT as an int
 * instead of throwing, so callers must test it themselves; 0 means success.
 */
namespace FenlaVio.ProjectCost.CreateUsers
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The runtime's ICLRStrongName interface, its methods in table order up to the one called.
	/// </summary>
	[ComImport]
	[Guid("9FD93CCF-3280-4391-B3A9-96E1CDE77C8D")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IClrStrongName
	{
		/// <summary>
		/// Each A and W pair differs only in how the path is marshalled: LPStr sends an ANSI
		/// string, LPWStr a UTF-16 one. hashAlgorithm is passed by reference so the native side can
		/// report the algorithm it used.
		/// </summary>
		[PreserveSig] int GetHashFromAssemblyFile([MarshalAs(UnmanagedType.LPStr)] string filePath, ref int hashAlgorithm, IntPtr hash, int hashSize, out int hashLength);
		[PreserveSig] int GetHashFromAssemblyFileW([MarshalAs(UnmanagedType.LPWStr)] string filePath, ref int hashAlgorithm, IntPtr hash, int hashSize, out int hashLength);
		[PreserveSig] int GetHashFromBlob(IntPtr blob, int blobSize, ref int hashAlgorithm, IntPtr hash, int hashSize, out int hashLength);
		[PreserveSig] int GetHashFromFile([MarshalAs(UnmanagedType.LPStr)] string filePath, ref int hashAlgorithm, IntPtr hash, int hashSize, out int hashLength);
		[PreserveSig] int GetHashFromFileW([MarshalAs(UnmanagedType.LPWStr)] string filePath, ref int hashAlgorithm, IntPtr hash, int hashSize, out int hashLength);
		[PreserveSig] int GetHashFromHandle(IntPtr fileHandle, ref int hashAlgorithm, IntPtr hash, int hashSize, out int hashLength);
		[PreserveSig] int StrongNameCompareAssemblies([MarshalAs(UnmanagedType.LPWStr)] string assembly1, [MarshalAs(UnmanagedType.LPWStr)] string assembly2, out int result);
		/// <summary>
		/// Frees a buffer that another method of this interface returned through an out IntPtr,
		/// such as a generated key blob or a signature.
		/// </summary>
		[PreserveSig] int StrongNameFreeBuffer(IntPtr buffer);
		[PreserveSig] int StrongNameGetBlob([MarshalAs(UnmanagedType.LPWStr)] string filePath, IntPtr blob, ref int blobSize);
		[PreserveSig] int StrongNameGetBlobFromImage(IntPtr image, int imageSize, IntPtr blob, ref int blobSize);
		[PreserveSig] int StrongNameGetPublicKey([MarshalAs(UnmanagedType.LPWStr)] string container, IntPtr keyBlob, int keyBlobSize, out IntPtr publicKey, out int publicKeySize);
		[PreserveSig] int StrongNameHashSize(int hashAlgorithm, out int hashSize);
		[PreserveSig] int StrongNameKeyDelete([MarshalAs(UnmanagedType.LPWStr)] string container);
		[PreserveSig] int StrongNameKeyGen([MarshalAs(UnmanagedType.LPWStr)] string container, int flags, out IntPtr keyBlob, out int keyBlobSize);
		[PreserveSig] int StrongNameKeyGenEx([MarshalAs(UnmanagedType.LPWStr)] string container, int flags, int keySize, out IntPtr keyBlob, out int keyBlobSize);
		[PreserveSig] int StrongNameKeyInstall([MarshalAs(UnmanagedType.LPWStr)] string container, IntPtr keyBlob, int keyBlobSize);
		[PreserveSig] int StrongNameSignatureGeneration([MarshalAs(UnmanagedType.LPWStr)] string filePath, [MarshalAs(UnmanagedType.LPWStr)] string container, IntPtr keyBlob, int keyBlobSize, out IntPtr signature, out int signatureSize);
		[PreserveSig] int StrongNameSignatureGenerationEx([MarshalAs(UnmanagedType.LPWStr)] string filePath, [MarshalAs(UnmanagedType.LPWStr)] string container, IntPtr keyBlob, int keyBlobSize, out IntPtr signature, out int signatureSize, int flags);
		[PreserveSig] int StrongNameSignatureSize(IntPtr publicKeyBlob, int publicKeyBlobSize, out int signatureSize);
		[PreserveSig] int StrongNameSignatureVerification([MarshalAs(UnmanagedType.LPWStr)] string filePath, int inFlags, out int outFlags);
		/// <summary>
		/// The I1 marshalling passes each bool as a single byte, as the native BOOLEAN parameters
		/// expect, instead of the four-byte default. wasVerified tells whether the signature was
		/// actually checked.
		/// </summary>
		[PreserveSig] int StrongNameSignatureVerificationEx([MarshalAs(UnmanagedType.LPWStr)] string filePath, [MarshalAs(UnmanagedType.I1)] bool forceVerification, [MarshalAs(UnmanagedType.I1)] out bool wasVerified);
	}
}
