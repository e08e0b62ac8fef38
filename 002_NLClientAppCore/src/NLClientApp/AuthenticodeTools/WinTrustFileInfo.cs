/*
 * Interop types for the Windows WinVerifyTrust API: a Unicode, sequentially laid out struct naming
 * the file to check, which owns an optional GUID buffer, and a wrapper that frees an unmanaged
 * pointer with the allocator it was made with. The struct must be disposed to release its GUID
 * buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace NLClientApp.AuthenticodeTools
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct WINTRUST_FILE_INFO : IDisposable
	{
		public UInt32 cbStruct;
		[MarshalAs(UnmanagedType.LPTStr)]
		public string pcwszFilePath; //LPCWSTR  
		public IntPtr hFile; //HANDLE  
		public IntPtr pgKnownSubject; //GUID*  
		public WINTRUST_FILE_INFO(string fileName, Guid subject)
		{
			// The marshalled size of the struct goes in cbStruct, as the WinTrust API expects.
			cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
			pcwszFilePath = fileName;
			if (subject != Guid.Empty)
			{
				// The GUID is copied into HGlobal memory only when it is non-empty; an empty GUID
				// leaves a null pointer, which Dispose then skips.
				pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
				Marshal.StructureToPtr(subject, pgKnownSubject, true);
			}
			else
			{
				pgKnownSubject = IntPtr.Zero;
			}
			hFile = IntPtr.Zero;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (pgKnownSubject != IntPtr.Zero)
			{
				Marshal.DestroyStructure(this.pgKnownSubject, typeof(Guid));
				Marshal.FreeHGlobal(this.pgKnownSubject);
			}
		}
	}
	// The class encapsulates unmanaged memory pointers used by WinVerifyTrust API
	internal sealed class UnmanagedPointer : IDisposable
	{
		private IntPtr m_ptr;
		private AllocMethod m_meth;
		internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
		{
			m_meth = method;
			m_ptr = ptr;
		}
		/// <summary>
		/// The finalizer frees the memory if Dispose was never called; Dispose(true) suppresses it
		/// afterwards.
		/// </summary>
		~UnmanagedPointer()
		{
			Dispose(false);
		}
		private void Dispose(bool disposing)
		{
			if (m_ptr != IntPtr.Zero)
			{
				if (m_meth == AllocMethod.HGlobal)
				{
					Marshal.FreeHGlobal(m_ptr);
				}
				else if (m_meth == AllocMethod.CoTaskMem)
				{
					Marshal.FreeCoTaskMem(m_ptr);
				}
				// Zeroing the pointer makes a repeated Dispose a no-op.
				m_ptr = IntPtr.Zero;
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
		/// <summary>
		/// Lets the wrapper be passed wherever an IntPtr is needed; once disposed, it yields
		/// IntPtr.Zero.
		/// </summary>
		public static implicit operator IntPtr(UnmanagedPointer ptr)
		{
			return ptr.m_ptr;
		}
	}
}
