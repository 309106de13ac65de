using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace NativeLayout
{
	[StructLayout(LayoutKind.Sequential, Size=4), MiscellaneousBits(64), DebugInfoInPDB, NativeCppClass]
	public struct NativeHandle
	{
		[SpecialName]
		public unsafe static void CopyFrom(NativeLayout.NativeHandle* pthis, NativeLayout.NativeHandle* pInitDlgP)

		{
			Module1.StringAssignString(pthis, pInitDlgP);
		}

		[SpecialName]
		public unsafe static void Release(NativeLayout.NativeHandle* pthis)
		{
			Module1.StringRelease(pthis);
		}
	}
}
