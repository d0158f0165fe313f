/*
 * Exposes a native hardware-access library to managed code as static extern methods for processor
 * model-specific registers, PCI configuration space, physical memory and I/O ports. Every method
 * is a direct P/Invoke binding with no managed logic, state or locking between calls. Each
 * declaration names its export by an exact decorated symbol, which lets several C# overloads share
 * one name while binding to different exports. The library loads on the first call of any member,
 * so a missing DLL surfaces then as DllNotFoundException rather than at startup.
 */
using System;
using System.Runtime.InteropServices;

namespace _817_WPF {
	/// <summary>
	/// Static, so no instance exists. A symbol missing from the loaded DLL throws
	/// EntryPointNotFoundException only when that particular method is first invoked.
	/// </summary>
	static class FTSHWAccess {
		/// <summary>
		/// Like every binding here, it uses the default Winapi calling convention because no
		/// CallingConvention is set. CharSet.Auto has nothing to act on, since no parameter is a
		/// string.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?GetDriverVersion@@YAKXZ", CharSet = CharSet.Auto)] [STAThread] public static extern uint GetDriverVersion();
		/// <summary>
		/// MSRHigh and MSRLow are ref, so the caller passes initialized variables whose contents
		/// the native code can overwrite. Together they carry the register as two 32-bit halves,
		/// and iCPU chooses the processor.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?GetMSRRegister@@YGKHKPAK0@Z", CharSet = CharSet.Auto)] public static extern uint GetMSRRegister(int iCPU, uint MSRAddress, ref uint MSRHigh, ref uint MSRLow);
		/// <summary>
		/// Adds a ushort processor group ahead of the MSR address. Argument order must match the
		/// export exactly, because marshaling is positional.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?GetMSRRegisterEx@@YGKHGKPAK0@Z", CharSet = CharSet.Auto)] public static extern uint GetMSRRegisterEx(int iCPU, ushort usProccesorGroup, uint MSRAddress, ref uint MSRHigh, ref uint MSRLow);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?HardwarePresent@@YAKXZ", CharSet = CharSet.Auto)] public static extern uint HardwarePresent();
		/// <summary>
		/// Both packed finders return their result through a ref ushort, in the same form taken by
		/// the BusDeviceFunction overloads below.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIFindClassCode@@YGGKGPAG@Z", CharSet = CharSet.Auto)] public static extern ushort PCIFindClassCode(uint ClassCode, ushort Index, ref ushort pBusDeviceFunction);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIFindDevice@@YGGGGGPAG@Z", CharSet = CharSet.Auto)] public static extern ushort PCIFindDevice(ushort DeviceID, ushort VendorID, ushort Index, ref ushort pBusDeviceFunction);
		/// <summary>
		/// Returns bus, device and function as three separate ref values instead of one packed
		/// ushort, matching the five-argument config overloads.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIFindDeviceEx@@YGGGGGPAG00@Z", CharSet = CharSet.Auto)] public static extern ushort PCIFindDeviceEx(ushort DeviceID, ushort VendorID, ushort Index, ref ushort busNumber, ref ushort deviceNumber, ref ushort functionNumber);
		/// <summary>
		/// Takes the 32-bit SegmentBusDeviceFunction form used by the Ex accessors, which widens
		/// the packed value so a segment can travel with bus, device and function.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIGetSegmentGroupNumber@@YGGK@Z", CharSet = CharSet.Auto)] public static extern ushort PCIGetSegmentGroupNumber(uint SegmentBusDeviceFunction);
		/// <summary>
		/// PCIReadConfigByte, Word and DWord each have two overloads that differ only in parameter
		/// count. C# picks by the arguments, so passing three values binds the packed-address
		/// export and five binds the separate-field export, each through its own EntryPoint.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIReadConfigByte@@YGGGGGGPAE@Z", CharSet = CharSet.Auto)] public static extern ushort PCIReadConfigByte(ushort BusNumber, ushort DeviceNumber, ushort FunctionNumber, ushort RegisterNumber, ref byte pValue);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIReadConfigByte@@YGGGGPAE@Z", CharSet = CharSet.Auto)] public static extern ushort PCIReadConfigByte(ushort BusDeviceFunction, ushort RegisterNumber, ref byte pValue);
		/// <summary>
		/// Ex readers take the 32-bit segment form plus a register number and return the value
		/// through ref pValue.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIReadConfigByteEx@@YGGKGPAE@Z", CharSet = CharSet.Auto)] public static extern ushort PCIReadConfigByteEx(uint SegmentBusDeviceFunction, ushort RegisterNumber, ref byte pValue);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIReadConfigDWord@@YGGGGPAK@Z", CharSet = CharSet.Auto)] public static extern ushort PCIReadConfigDWord(ushort BusDeviceFunction, ushort RegisterNumber, ref uint pValue);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIReadConfigDWord@@YGGGGGGPAK@Z", CharSet = CharSet.Auto)] public static extern ushort PCIReadConfigDWord(ushort BusNumber, ushort DeviceNumber, ushort FunctionNumber, ushort RegisterNumber, ref uint pValue);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIReadConfigDWordEx@@YGGKGPAK@Z", CharSet = CharSet.Auto)] public static extern ushort PCIReadConfigDWordEx(uint SegmentBusDeviceFunction, ushort RegisterNumber, ref uint pValue);
		/// <summary>
		/// The [Out] byte array is passed as a pointer with no length, so the caller must allocate
		/// it large enough for whatever the native routine writes. The array is filled in place.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIReadConfigSpace@@YGKGGGPAE@Z", CharSet = CharSet.Auto)] public static extern uint PCIReadConfigSpace(ushort busNumber, ushort deviceNumber, ushort functionNumber, [Out] byte[] PCIConfigInfo);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIReadConfigSpaceHdr@@YGKGGGPAE@Z", CharSet = CharSet.Auto)] public static extern uint PCIReadConfigSpaceHdr(ushort busNumber, ushort deviceNumber, ushort functionNumber, [Out] byte[] PCIConfigInfo);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIReadConfigWord@@YGGGGGGPAG@Z", CharSet = CharSet.Auto)] public static extern ushort PCIReadConfigWord(ushort BusNumber, ushort DeviceNumber, ushort FunctionNumber, ushort RegisterNumber, ref ushort pValue);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIReadConfigWord@@YGGGGPAG@Z", CharSet = CharSet.Auto)] public static extern ushort PCIReadConfigWord(ushort BusDeviceFunction, ushort RegisterNumber, ref ushort pValue);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIReadConfigWordEx@@YGGKGPAG@Z", CharSet = CharSet.Auto)] public static extern ushort PCIReadConfigWordEx(uint SegmentBusDeviceFunction, ushort RegisterNumber, ref ushort pValue);
		/// <summary>
		/// Writers take their value by value rather than by ref, so nothing is copied back into the
		/// caller's variables. The returned ushort is the export's own result.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIWriteConfigByte@@YGGGGE@Z", CharSet = CharSet.Auto)] public static extern ushort PCIWriteConfigByte(ushort BusDeviceFunction, ushort RegisterNumber, byte Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIWriteConfigByte@@YGGGGGGE@Z", CharSet = CharSet.Auto)] public static extern ushort PCIWriteConfigByte(ushort busNumber, ushort deviceNumber, ushort functionNumber, ushort Offset, byte Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIWriteConfigByteEx@@YGGKGE@Z", CharSet = CharSet.Auto)] public static extern ushort PCIWriteConfigByteEx(uint SegmentBusDeviceFunction, ushort RegisterNumber, byte Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIWriteConfigDWord@@YGGGGK@Z", CharSet = CharSet.Auto)] public static extern ushort PCIWriteConfigDWord(ushort BusDeviceFunction, ushort RegisterNumber, uint Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIWriteConfigDWord@@YGGGGGGK@Z", CharSet = CharSet.Auto)] public static extern ushort PCIWriteConfigDWord(ushort busNumber, ushort deviceNumber, ushort functionNumber, ushort Offset, uint Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIWriteConfigDWordEx@@YGGKGK@Z", CharSet = CharSet.Auto)] public static extern ushort PCIWriteConfigDWordEx(uint SegmentBusDeviceFunction, ushort RegisterNumber, uint Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIWriteConfigWord@@YGGGGGGG@Z", CharSet = CharSet.Auto)] public static extern ushort PCIWriteConfigWord(ushort busNumber, ushort deviceNumber, ushort functionNumber, ushort Offset, ushort Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIWriteConfigWord@@YGGGGG@Z", CharSet = CharSet.Auto)] public static extern ushort PCIWriteConfigWord(ushort BusDeviceFunction, ushort RegisterNumber, ushort Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?PCIWriteConfigWordEx@@YGGKGG@Z", CharSet = CharSet.Auto)] public static extern ushort PCIWriteConfigWordEx(uint SegmentBusDeviceFunction, ushort RegisterNumber, ushort Value);
		/// <summary>
		/// Memory readers come as a single 32-bit low-address form and as a high/low pair. The
		/// single-argument overloads take only a uint, so a higher address needs the pair or the
		/// ulong QWord form.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?ReadMemoryByte@@YGEK@Z", CharSet = CharSet.Auto)] public static extern byte ReadMemoryByte(uint phyAddressLow);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?ReadMemoryByte@@YGEKK@Z", CharSet = CharSet.Auto)] public static extern byte ReadMemoryByte(uint phyAddressHigh, uint phyAddressLow);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?ReadMemoryDWord@@YGKK@Z", CharSet = CharSet.Auto)] public static extern uint ReadMemoryDWord(uint phyAddressLow);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?ReadMemoryDWord@@YGKKK@Z", CharSet = CharSet.Auto)] public static extern uint ReadMemoryDWord(uint phyAddressHigh, uint phyAddressLow);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?ReadMemoryQWord@@YG_K_K@Z", CharSet = CharSet.Auto)] public static extern ulong ReadMemoryQWord(ulong phyAddress);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?ReadMemoryWord@@YGGK@Z", CharSet = CharSet.Auto)] public static extern ushort ReadMemoryWord(uint phyAddressLow);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?ReadMemoryWord@@YGGKK@Z", CharSet = CharSet.Auto)] public static extern ushort ReadMemoryWord(uint phyAddressHigh, uint phyAddressLow);
		/// <summary>
		/// The register halves are passed by value, unlike the ref halves of GetMSRRegister, so the
		/// caller's variables are never written.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?SetMSRRegister@@YGKHKKK@Z", CharSet = CharSet.Auto)] public static extern uint SetMSRRegister(int iCPU, uint MSRAddress, uint MSRHigh, uint MSRLow);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?SetMSRRegisterEx@@YGKHGKKK@Z", CharSet = CharSet.Auto)] public static extern uint SetMSRRegisterEx(int iCPU, ushort usProcessorGroup, uint MSRAddress, uint MSRHigh, uint MSRLow);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?WriteMemoryByte@@YGEKE@Z", CharSet = CharSet.Auto)] public static extern byte WriteMemoryByte(uint phyAddressLow, byte Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?WriteMemoryByte@@YGEKKE@Z", CharSet = CharSet.Auto)] public static extern byte WriteMemoryByte(uint phyAddressHigh, uint phyAddressLow, byte Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?WriteMemoryDWord@@YGKKK@Z", CharSet = CharSet.Auto)] public static extern uint WriteMemoryDWord(uint phyAddressLow, uint Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?WriteMemoryDWord@@YGKKKK@Z", CharSet = CharSet.Auto)] public static extern uint WriteMemoryDWord(uint phyAddressHigh, uint phyAddressLow, uint Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?WriteMemoryQWord@@YG_K_K0@Z", CharSet = CharSet.Auto)] public static extern ulong WriteMemoryQWord(ulong phyAddress, ulong Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?WriteMemoryWord@@YGGKG@Z", CharSet = CharSet.Auto)] public static extern ushort WriteMemoryWord(uint phyAddressLow, ushort Value);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?WriteMemoryWord@@YGGKKG@Z", CharSet = CharSet.Auto)] public static extern ushort WriteMemoryWord(uint phyAddressHigh, uint phyAddressLow, ushort Value);
		/// <summary>
		/// Port readers take a ushort port, which limits ports to 0 through 65535. They differ only
		/// in the width of the returned value.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?_Inp@@YGEG@Z", CharSet = CharSet.Auto)] public static extern byte _Inp(ushort usPort);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?_Inpw@@YGGG@Z", CharSet = CharSet.Auto)] public static extern ushort _Inpw(ushort usPort);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?_Inpd@@YGKG@Z", CharSet = CharSet.Auto)] public static extern uint _Inpd(ushort usPort);
		/// <summary>
		/// Port writers take the port first and the data second. Swapping them still compiles,
		/// because both parameters are ushort in _Outp and _Outpw.
		/// </summary>
		[DllImport("FTSHWAccess.dll", EntryPoint = "?_Outp@@YGEGG@Z", CharSet = CharSet.Auto)] public static extern byte _Outp(ushort usPort, ushort databyte);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?_Outpw@@YGGGG@Z", CharSet = CharSet.Auto)] public static extern ushort _Outpw(ushort usPort, ushort dataword);
		[DllImport("FTSHWAccess.dll", EntryPoint = "?_Outpd@@YGKGK@Z", CharSet = CharSet.Auto)] public static extern uint _Outpd(ushort usPort, uint datalong);
	}
}
