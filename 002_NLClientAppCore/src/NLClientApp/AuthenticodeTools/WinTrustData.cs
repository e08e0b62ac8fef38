using System;
using System.Runtime.InteropServices;

namespace NLClientApp.AuthenticodeTools
{
	/// <summary>
	/// The WINTRUST_DATA block WinVerifyTrust reads: check one file, show no UI, no revocation
	/// check. It holds a copy of the file info in unmanaged memory, freed on Dispose or, as the
	/// caller does not dispose it, by the finalizer. Only blittable fields, so copying it to
	/// unmanaged memory with fDeleteOld frees nothing.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal sealed class WINTRUST_DATA : IDisposable
	{
		public UInt32 cbStruct;
		public IntPtr pPolicyCallbackData;
		public IntPtr pSIPClientData;
		public UiChoice dwUIChoice;
		public RevocationCheckFlags fdwRevocationChecks;
		public UnionChoice dwUnionChoice;
		public IntPtr pFile; //WINTRUST_FILE_INFO*
		public StateAction dwStateAction;
		public IntPtr hWVTStateData;
		public IntPtr pwszURLReference;
		public TrustProviderFlags dwProvFlags;
		public UIContext dwUIContext;

		public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
		{
			cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
			dwUIChoice = UiChoice.NoUI;
			fdwRevocationChecks = RevocationCheckFlags.None;
			dwUnionChoice = UnionChoice.File;
			dwStateAction = StateAction.Ignore;
			dwProvFlags = TrustProviderFlags.Safer;
			dwUIContext = UIContext.Execute;

			pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
			Marshal.StructureToPtr(fileInfo, pFile, false);
		}

		~WINTRUST_DATA()
		{
			Dispose(false);
		}

		private void Dispose(bool disposing)
		{
			if (pFile != IntPtr.Zero)
			{
				// Frees the path string the copy allocated, then the block itself.
				Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
				Marshal.FreeHGlobal(pFile);
				pFile = IntPtr.Zero;
			}
			if (disposing)
			{
				GC.SuppressFinalize(this);
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
	}
}
