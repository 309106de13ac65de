using CrtImplementationDetails;
using NativeLayout;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;

internal partial class Module1
{
    [FixedAddressValueType]
    internal static int ExitGuard;

    [FixedAddressValueType]
    internal static Progress.State StartupProgress;

    [FixedAddressValueType]
    internal static bool AppDomainReady;

    [FixedAddressValueType]
    internal static Progress.State LoadProgress;

    [FixedAddressValueType]
    internal static int ExitRegistrations;

    [FixedAddressValueType]
    internal static Progress.State RegistrationProgress;

    [FixedAddressValueType]
    internal static Progress.State UnloadProgress;

    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    [FixedAddressValueType]
    internal static unsafe void* ManagedHandle;

    [FixedAddressValueType]
    internal static int InitDepth;

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_encode_pointer"), SuppressUnmanagedCodeSecurity, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public unsafe static extern void* _encode_pointer(void* p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_decode_pointer"), ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* _decode_pointer(void* p0);

    [DllImport("MSVCR80.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_encoded_null"), SuppressUnmanagedCodeSecurity, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public unsafe static extern void* _encoded_null();

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern NativeHandle* StringAssignAnsiN(NativeHandle* p0, sbyte* p1, int p2);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern NativeHandle* StringAssignWideN(NativeHandle* p0, char* p1, int p2);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void AfxThrowMemoryException();

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void AfxThrowOleException(int p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void* malloc(uint p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void free(void* p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void AfxThrowArchiveException(int p0, sbyte* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern uint ArchiveReadRaw(CArchive* p0, void* p1, uint p2);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint AfxReadStringLength(CArchive* p0, int* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern sbyte* BufferGetPointer(NativeBuffer* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void ArchiveWriteBytes(CArchive* p0, void* p1, uint p2);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern int BufferGetLength(NativeBuffer* p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void AfxWriteStringLength(CArchive* p0, uint p1, int p2);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern int __CxxDetectRethrow(void* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern NativeHandle* StringConcat(NativeHandle* p0, NativeHandle* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void FreeNativeBlock(void* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void ListRemoveAll(CObList* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern CObList* ListTruncate(CObList* p0, int p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void StringRelease(NativeHandle* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern NativeHandle* StringReset(NativeHandle* p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void AfxClassInit(CRuntimeClass* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void delete(void* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void* @new(uint p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static extern bool BufferIsEmpty(NativeBuffer* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void BufferConcatenate(NativeBuffer* p0, sbyte* p1, int p2, sbyte* p3, int p4);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern NativeHandle* StringSetManager(NativeHandle* p0, IAtlStringMgr* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern IAtlStringMgr* StringGetManager(NativeHandle* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern int StringCompareAnsi(NativeHandle* p0, sbyte* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern int AnsiStringLength(sbyte* p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void AfxThrowInvalidArgException();

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern NativeHandle* StringAssignAnsi(NativeHandle* p0, sbyte* p1);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern void MemFileAttach(CMemFile* p0, byte* p1, uint p2, uint p3);

    [SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void MemFileDetach(CMemFile* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern CMemFile* MemFileGrow(CMemFile* p0, uint p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void FileClose(CFile* p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void ReportFileError(int p0, sbyte* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void ArchiveClose(CArchive* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void ArchiveFlush(CArchive* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern CArchive* ArchiveOpen(CArchive* p0, CFile* p1, uint p2, int p3, void* p4);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void AfxThrowFileException(int p0, int p1, sbyte* p2);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern int FileOpenNative(CFile* p0, sbyte* p1, uint p2, CFileException* p3);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern CException* ExceptionRelease(CException* p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern int FileGetStatus(sbyte* p0, CFileStatus* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern NativeHandle* StringAssignString(NativeHandle* p0, NativeHandle* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern NativeHandle* StringConcatAnsi(NativeHandle* p0, sbyte* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int isalnum(int p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern byte* _mbschr(byte* p0, uint p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern sbyte* _strdup(sbyte* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern __POSITION* ListFindPosition(CObList* p0, CObject* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern NativeHandle* StringListAddTail(CStringList* p0, NativeHandle* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern __POSITION* StringListFindPosition(CStringList* p0, NativeHandle* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern CObject* ListGetHead(CObList* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void StringListRemoveAll(CStringList* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void FileDestroy(CFile* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern CFile* FileReset(CFile* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void StringListDestroy(CStringList* p0);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern CStringList* StringListTruncate(CStringList* p0, int p1);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern CRuntimeClass* GetRuntimeClassNative();

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern int StringFindChar(NativeHandle* p0, sbyte p1, int p2);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern NativeHandle* StringMidCopy(NativeHandle* p0, NativeHandle* p1, int p2);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern NativeHandle* StringLeftCopy(NativeHandle* p0, NativeHandle* p1, int p2);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern NativeHandle* StringRightCopy(NativeHandle* p0, NativeHandle* p1, int p2);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void** MapLookupPointer(CMapStringToPtr* p0, sbyte* p1);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern sbyte BufferGetCharAt(NativeBuffer* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern sbyte* BufferGetData(NativeBuffer* p0);

    [SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern NativeHandle* StringFillChar(NativeHandle* p0, sbyte p1, int p2);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern NativeHandle* StringAppendBuffer(NativeHandle* p0, NativeBuffer* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern int StringCompareRange(NativeHandle* p0, sbyte* p1, sbyte* p2);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern int StringTrimChar(NativeHandle* p0, sbyte p1);

    [SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern NativeHandle* StringParseToken(NativeHandle* p0, NativeHandle* p1, sbyte* p2, int* p3);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern int StringFindAnsi(NativeHandle* p0, sbyte* p1, int p2);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern CPlex* PlexAlloc(CPlex** p0, uint p1, uint p2);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint ArchiveReadCount(CArchive* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void ArchiveWriteCount(CArchive* p0, uint p1);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged), DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern void PlexFree(CPlex* p0);

    [SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void BufferSetLength(NativeBuffer* p0, int p1);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int IsCharAlphaA(sbyte p0);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern int IsCharAlphaNumericA(sbyte p0);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern NativeHandle* StringFormatAnsi(NativeHandle* p0, sbyte* p1);

    [SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern NativeHandle* StringAppendChar(NativeHandle* p0, sbyte p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void BufferRelease(NativeBuffer* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern int ObjectIsKindOf(CObject* p0, CRuntimeClass* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern NativeHandle* StringAppendAnsi(NativeHandle* p0, sbyte* p1);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern NativeHandle* StringConcatWide(NativeHandle* p0, char* p1);

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern IAtlStringMgr* AfxGetStringManager();

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void BufferInitialize(NativeBuffer* p0);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern NativeBuffer* BufferAttachManager(NativeBuffer* p0, IAtlStringMgr* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern byte* MemFileGetData(CMemFile* p0);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern int MapContainsKey(CMapStringToOb* p0, sbyte* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern CObject** MapLookupObject(CMapStringToOb* p0, sbyte* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern int MapTryGetObject(CMapStringToOb* p0, sbyte* p1, CObject** p2);

    [SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern sbyte* BufferGetDataAt(NativeBuffer* p0, int p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern void MapRemoveAllPointers(CMapStringToPtr* p0);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern void MapGetNextPointer(CMapStringToPtr* p0, __POSITION** p1, NativeHandle* p2, void** p3);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern CMapStringToPtr* MapResizePointers(CMapStringToPtr* p0, int p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void MapRemoveAllObjects(CMapStringToOb* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void MapGetNextObject(CMapStringToOb* p0, __POSITION** p1, NativeHandle* p2, CObject** p3);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern CMapStringToOb* MapResizeObjects(CMapStringToOb* p0, int p1);

    [SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern int MapTryGetString(CMapStringToString* p0, sbyte* p1, NativeHandle* p2);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity, DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern NativeHandle* MapGetString(CMapStringToString* p0, sbyte* p1);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void MapRemoveAllStrings(CMapStringToString* p0);

    [SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged), DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint="")]
    public unsafe static extern void MapDestroyStrings(CMapStringToString* p0);

    [DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public unsafe static extern CMapStringToString* MapResizeStrings(CMapStringToString* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* _getFiberPtrId();

    [MethodImpl(MethodImplOptions.Unmanaged), DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity]
    public static extern void _amsg_exit(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void __security_init_cookie();

    [DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void LogNativeException(string p0, Exception p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void LogNativeMessage(string p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void ResetNativeState();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void ChainExceptions(Exception p0, Exception p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void RegisterAppExitHandler(EventHandler p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void _cexit();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint=""), SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern void terminate();

    internal unsafe static CRuntimeClass* GetRuntimeClass()
    {
        return GetThisRuntimeClass();
    }

    internal unsafe static void SetTrieNodeCondition(BTIATrieNode* e, NativeHandle* aCondition)
    {
        StringConcat((NativeHandle*)((nint)e + 76), aCondition);
    }

    internal unsafe static NativeHandle* GetTrieNodeCondition(BTIATrieNode* e)
    {
        return (NativeHandle*)((nint)e + 76);
    }

    internal unsafe static void DumpObject(CObject* e, CDumpContext* dc)
    {
    }

    internal unsafe static void ClearObject(CObject* e)
    {
    }

    internal static void ThrowIfFailed(int hr)
    {
        if (hr == -2147024882)
        {
            AfxThrowMemoryException();
        }
        AfxThrowOleException(hr);
    }

    internal unsafe static void AllocateWideBuffer(WideBuffer* e, uint nBytes)
    {
        char* f = (char*)malloc(nBytes);
        if (f == null)
        {
            ThrowIfFailed(-2147024882);
        }
        *(char**)e = f;
    }

    internal unsafe static void AllocateNarrowBuffer(NarrowBuffer* e, uint nBytes)
    {
        sbyte* f = (sbyte*)malloc(nBytes);
        if (f == null)
        {
            ThrowIfFailed(-2147024882);
        }
        *(sbyte**)e = f;
    }

    internal unsafe static void FreeWideBufferIfHeap(WideBuffer* e)
    {
        if (!(*(int*)e == (nint)e + 4))
        {
            FreeWideBuffer(e);
        }
    }

    internal unsafe static void FreeWideBuffer(WideBuffer* e)
    {
        free(*(void**)e);
    }

    internal unsafe static void FreeNarrowBufferIfHeap(NarrowBuffer* e)
    {
        if (!(*(int*)e == (nint)e + 4))
        {
            FreeNarrowBuffer(e);
        }
    }

    internal unsafe static void FreeNarrowBuffer(NarrowBuffer* e)
    {
        free(*(void**)e);
    }

    internal unsafe static void DeleteObject(void* p)
    {
        delete(p);
    }

    internal unsafe static void* AllocateMemory(uint nSize)
    {
        return @new(nSize);
    }

    internal unsafe static CRuntimeClass* GetRuntimeClassFromNative()
    {
        return GetRuntimeClassNative();
    }

    internal unsafe static void AddTrieTag(BTIATrie* e, NativeHandle* identification, NativeHandle* multiTag)
    {
        AddTrieTagAnsi(e, identification, BufferGetPointer((NativeBuffer*)multiTag));
    }

    internal unsafe static void SerializeObject(CObject* e, CArchive* ar)
    {
    }

    internal unsafe static CRuntimeClass* GetRuntimeClassForSerial()
    {
        return GetRuntimeClassNative();
    }

    internal unsafe static int FilterLoadFile(BTIATrieFilter* e, NativeHandle* fileName)
    {
        return TrieLoadFile((BTIATrie*)e, fileName);
    }

    internal unsafe static void FilterSaveFile(BTIATrieFilter* e, NativeHandle* fileName)
    {
        TrieSaveFile((BTIATrie*)e, fileName);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool StringEqualsAnsi(NativeHandle* str1, sbyte* psz2)
    {
        return (byte)(StringCompareAnsi(str1, psz2) == 0 ? 1 : 0) != 0;
    }

    internal unsafe static void VisitNode(Node* e, int level)
    {
    }

    internal unsafe static int GetNodeWeight(Node* e)
    {
        return 1;
    }

    internal unsafe static void ReleaseNode(Node* e)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsNodeComposite(Node* e)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsNodeTerminal(Node* e)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsNodeOptional(Node* e)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsNodeNegated(Node* e)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsNodeEmpty(Node* e)
    {
        return false;
    }

    internal unsafe static int GetNodeDepth(Node* e, int l)
    {
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsNodeAlwaysTrue(Node* e)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool OrMatchesNode(OrNode* e, Node* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool OrMatchesAnd(OrNode* e, AndNode* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool OrMatchesOr(OrNode* e, OrNode* other)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool OrMatchesTag(OrNode* e, Tag* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool OrMatchesExpression(OrNode* e, Expression* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsOrEmpty(OrNode* e)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsOrLeaf(OrNode* e)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsOrTautology(OrNode* e)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsOrContradiction(OrNode* e)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AndMatchesNode(AndNode* e, Node* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AndMatchesAnd(AndNode* e, AndNode* other)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AndMatchesOr(AndNode* e, OrNode* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AndMatchesTag(AndNode* e, Tag* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AndMatchesExpression(AndNode* e, Expression* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsAndEmpty(AndNode* e)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsAndLeaf(AndNode* e)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsAndTautology(AndNode* e)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsAndContradiction(AndNode* e)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TagMatchesNode(Tag* e, Node* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TagMatchesAnd(Tag* e, AndNode* other)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TagMatchesOr(Tag* e, OrNode* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TagMatchesTag(Tag* e, Tag* other)
    {
        byte f = (byte)(StringCompareAnsi((NativeHandle*)((nint)e + 4), BufferGetPointer((NativeBuffer*)((nint)other + 4))) == 0 ? 1 : 0);
        return f != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TagMatchesExpression(Tag* e, Expression* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsTagEmpty(Tag* e)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsTagLeaf(Tag* e)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsTagTautology(Tag* e)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ExpressionMatchesNode(Expression* e, Node* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ExpressionMatchesAnd(Expression* e, AndNode* other)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ExpressionMatchesOr(Expression* e, OrNode* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ExpressionMatchesTag(Expression* e, Tag* other)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsExpressionTrue(Expression* e)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsExpressionAlwaysTrue(Expression* e)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsExpressionConstant(Expression* e)
    {
        return true;
    }

    internal unsafe static int GetExpressionValue(Expression* e)
    {
        return *(int*)((nint)e + 16);
    }

    internal unsafe static CRuntimeClass* GetRuntimeClassForExpression()
    {
        return GetRuntimeClassNative();
    }

    internal unsafe static __POSITION* GetListPositionAt(TagPointerList* e, int nIndex)
    {
        if (nIndex < *(int*)((nint)e + 12) && nIndex >= 0)
        {
            TagPointerList.CNode* f = *(TagPointerList.CNode**)((nint)e + 4);
            if (nIndex != 0)
            {
                do
                {
                    nIndex = nIndex - 1;
                    f = *(TagPointerList.CNode**)f;
                }
                while (nIndex != 0);
            }
            return (__POSITION*)f;
        }
        return null;
    }

    internal unsafe static void SerializeNodeArray(CArchive* ar, Node** pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
        {
            AfxThrowInvalidArgException();
        }
        uint e;
        uint f;
        uint l;
        uint n;
        Node** p;
        if ((*(int*)((nint)ar + 24) & 1) == 0)
        {
            f = (uint)nCount;
            Node** t = pElements;
            if ((uint)nCount > 0u)
            {
                do
                {
                    if (f < 536870911u)
                    {
                        n = f;
                    }
                    else
                    {
                       n = 536870911u;
                    }
                    ArchiveWriteBytes(ar, (void*)t, (uint)(n * 4u));
                    f = f - n;
                    t = (Node**)((int)(n * 4u) + (nint)t);
                }
                while (f > 0u);
            }
        }
        else
        {
            e = (uint)nCount;
            p = pElements;
            if ((uint)nCount > 0u)
            {
                do
                {
                    if (e < 536870911u)
                    {
                        l = e;
                    }
                    else
                    {
                        l = 536870911u;
                    }
                    uint @as = l * 4u;
                    if (ArchiveReadRaw(ar, (void*)p, @as) != @as)
                    {
                        AfxThrowArchiveException(3, null);
                        return;
                    }
                    e = e - l;
                    p = (Node**)((int)(l * 4u) + (nint)p);
                }
                while (e > 0u);
            }
        }
    }

    internal unsafe static void ReleaseMultiTagConverter(MultiTagConverter* e)
    {
        StringRelease((NativeHandle*)e);
    }

    internal unsafe static void SetMapObject(CMapStringToOb* e, sbyte* key, CObject* newValue)
    {
        *MapLookupObject(e, key) = newValue;
    }

    internal unsafe static CRuntimeClass* GetRuntimeClassForMap()
    {
        return GetRuntimeClassNative();
    }

    internal unsafe static void ClearFilterTable(PDAFilterTable* e)
    {
        MapRemoveAllStrings((CMapStringToString*)((nint)e + 4));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeShutdownInProgress()
    {
        int f;
        if (__native_dllmain_reason == uint.MaxValue)
        {
            f = 0;
        }
        else
        {
            f = 1;
        }
        if ((byte)f == 0)
        {
            return true;
        }
        int l;
        if (__native_vcclrit_reason == uint.MaxValue)
        {
            l = 0;
        }
        else
        {
            l = 1;
        }
        if ((byte)l != 0)
        {
            return true;
        }
        int e;
        if ((byte)(__native_dllmain_reason == 1u ? 1 : 0) == 0 && (byte)(__native_dllmain_reason == 0u ? 1 : 0) == 0)
        {
            e = 1;
        }
        else
        {
            e = 0;
        }
        return (byte)e != 0;
    }

    internal unsafe static int KeepManagedAlive(void* cookie)
    {
        GC.KeepAlive((object)int.MaxValue);
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldRunExitHandlers()
    {
        int e;
        if (IsDomainLoaded() && !DomainInitialized || IsNativeLoaded() && !NativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized)
        {
            e = 1;
        }
        else
        {
            e = 0;
        }
        return (byte)e != 0;
    }

    internal static void ResetExitRegistrations()
    {
        ExitRegistrations = 0;
    }

    internal static void ResetExitGuard()
    {
        ExitGuard = 0;
    }

    internal static void ResetAppDomainReady()
    {
        AppDomainReady = false;
    }

    internal static void ResetStartupProgress()
    {
        RegistrationProgress = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetLoadProgress()
    {
        LoadProgress = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetRegistrationProgress()
    {
        UnloadProgress = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetUnloadProgress()
    {
        StartupProgress = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal unsafe static void SetDefaultAppDomainLoadFailure(CrtImplementationDetails.LanguageSupport* e)
    {
        SetHandleMessage((ManagedHandleCell*)e, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultAppDomain();
    }

    [DebuggerStepThrough]
    internal unsafe static void SetUnloadRegistrationFailure(CrtImplementationDetails.LanguageSupport* e)
    {
        SetHandleMessage((ManagedHandleCell*)e, "The C++ module failed to load during registration for the unload events.\n");
        RegisterAppExitHandler(new EventHandler(OnAppDomainUnload));
    }

    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    internal unsafe static int RunExitCallback(void* cookie)
    {
        _exit_callback();
        DomainInitialized = false;
        if (CrtExitPending)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            CrtExitPending = false;
        }
        NativeInitialized = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), PrePrepareMethod]
    internal static void OnAppDomainUnload(object source, EventArgs arguments)
    {
        if (ExitRegistrations != 0 && Interlocked.Exchange(ref ExitGuard, 1) == 0)
        {
            bool e = Interlocked.Decrement(ref ModuleRefCount) == 0;
            _app_exit_callback();
            if ((byte)(e ? 1 : 0) != 0)
            {
                UninitializeModule();
            }
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), DebuggerStepThrough]
    internal unsafe static void ReleaseOnFailure(CrtImplementationDetails.LanguageSupport* e, Exception innerException)
    {
        try
        {
            bool l = (byte)(Interlocked.Decrement(ref ModuleRefCount) == 0 ? 1 : 0) != 0;
            RunAppExitCallback();
            if (l)
            {
                UninitializeModule();
            }
        }
        catch (Exception f)
        {
            ChainExceptions(innerException, f);
        }
    }

    [DebuggerStepThrough, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void LoadNativeModule(CrtImplementationDetails.LanguageSupport* e)
    {
        bool f = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleMessage((ManagedHandleCell*)e, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref ModuleRefCount);
                f = true;
            }
            InitializeModule(e);
        }
        catch (Exception l)
        {
            if (f)
            {
                ReleaseOnFailure(e, l);
            }
            LogNativeException(GetHandleMessage((ManagedHandleCell*)e), l);
        }
    }

    internal unsafe static CrtImplementationDetails.LanguageSupport* InitializeHandle(CrtImplementationDetails.LanguageSupport* e)
    {
        AllocateManagedHandle((ManagedHandleCell*)e);
        return e;
    }

    internal unsafe static void ReleaseHandle(CrtImplementationDetails.LanguageSupport* e)
    {
        FreeManagedHandle((ManagedHandleCell*)e);
    }

    [DebuggerStepThrough]
    internal unsafe static ManagedHandleCell* AllocateManagedHandle(ManagedHandleCell* e)
    {
        IntPtr f = (nint)GCHandle.Alloc(null);
        *(void**)e = f.ToPointer();
        return e;
    }

    [DebuggerStepThrough]
    internal unsafe static void FreeManagedHandle(ManagedHandleCell* e)
    {
        IntPtr f = new IntPtr(*(int*)e);
        GCHandle l = (GCHandle)f;
        l.Free();
        *(int*)e = 0;
    }

    [DebuggerStepThrough]
    internal unsafe static ManagedHandleCell* SetHandleMessage(ManagedHandleCell* e, string t)
    {
        IntPtr f = new IntPtr(*(int*)e);
        GCHandle l = (GCHandle)f;
        l.Target = t;
        return e;
    }

    internal unsafe static string GetHandleMessage(ManagedHandleCell* e)
    {
        IntPtr f = new IntPtr(*(int*)e);
        GCHandle l = (GCHandle)f;
        return (string)l.Target;
    }

    [DebuggerStepThrough]
    internal unsafe static ValueType GetManagedHandleValue()
    {
        if (ManagedHandle != null)
        {
            IntPtr e = new IntPtr(ManagedHandle);
            return (ValueType)GCHandle.FromIntPtr(e);
        }
        return null;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsHandleAllocated()
    {
        int e;
        if (GetManagedHandle() == null)
        {
            e = 0;
        }
        else
        {
            e = 1;
        }
        return (byte)e != 0;
    }

    [DebuggerStepThrough]
    internal unsafe static void EnsureHandle()
    {
        if (!IsHandleAllocated())
        {
            object e = new object();
            ManagedHandle = null;
            CreateManagedHandle(e);
            InitDepth = 0;
        }
        InitDepth = InitDepth + 1;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnsureHandle()
    {
        EnsureHandle();
        return IsHandleAllocated();
    }

    [DebuggerStepThrough]
    internal static void ReleaseHandleRef()
    {
        InitDepth = InitDepth - 1;
        if (InitDepth == 0)
        {
            DestroyManagedHandle();
        }
    }

    [DebuggerStepThrough]
    internal unsafe static int _initatexit_m()
    {
        bool l = true;
        int f = 0;
        if (TryEnsureHandle() == l)
        {
            IntPtr e = Marshal.AllocHGlobal(128);
            OnExitBegin = (delegate*<void>*)_encode_pointer(e.ToPointer());
            OnExitEnd = OnExitBegin;
            ExitListSize = 32u;
            f = 1;
        }
        return f;
    }

    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        bool f = true;
        if (TryEnsureHandle() == f)
        {
            IntPtr e = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(e.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        IntPtr e;
        RuntimeMethodHandle f;
        ModuleHandle l = GetThisModuleHandle();
        f = l.ResolveMethodHandle((int)methodToken);
        e = f.GetFunctionPointer();
        return (delegate*<void*>)e.ToPointer();
    }
}
