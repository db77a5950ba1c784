/*
 * Wraps one SerialPort for connecting, sending raw or framed bytes and collecting received bytes,
 * and lists the machine's serial ports by asking Windows SetupAPI and the registry for each port's
 * name, description and hardware id, which also lets callers find ports by hex PID and VID.
 * Received data flows from the port's DataReceived event through Read into Rx_buffer and then to
 * read_callback, so read_callback must be assigned before a port is connected, and msg before a
 * recognized serial error can arrive. Three resource classes each create their ResourceManager on
 * first use. A lens catalog loads records from embedded JSON once, through a shared instance
 * created on first access. It matches them by focal length, an optional name query and an optional
 * maximum aperture, and NumberIn extracts the number from text such as "35-70mm" or "1:2.0".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.IO.Pipes;
using System.IO.Ports;
using LM2RF_adapter;
using System.Runtime.InteropServices;
using System.Collections;
using System.Diagnostics;
using System.Text.Json;
using System.Globalization;
using ReaLTaiizor.Forms;
using ReaLTaiizor.Manager;
using ReaLTaiizor.Design.Metro;
using System.Drawing.Drawing2D;
using ReaLTaiizor.Controls;
using System.Linq;
using System.Drawing.Text;

#region UART class
/// <summary>
/// Owns one SerialPort handle, replaced by a fresh default SerialPort when opening fails. Rx_buffer
/// and Tx_buffer keep every byte read or written; nothing in this class clears them, so they grow
/// until a caller clears or replaces them.
/// </summary>
public class UART
{
    /// <summary>
    /// Port_ErrorReceived calls this delegate directly; invoking it while it is null throws.
    /// </summary>
    public MsgHandle msg;
    public delegate void MsgHandle(string str, params object[] args);
    public struct PORT_INFO
    {
        public string port_name;
        public string description;
        public string hardware_id;
    }

    /// <summary>
    /// Both counts are totals since the lists were created or last cleared or replaced by a caller,
    /// not bytes pending on the port.
    /// </summary>
    public int Rx_buffer_count { get { return Rx_buffer.Count; } }
    public int Tx_buffer_count { get { return Tx_buffer.Count; } }
    public List<byte> Rx_buffer { set;get; } = new List<byte>();
    public List<byte> Tx_buffer { set; get; } = new List<byte>();
    /// <summary>
    /// Read calls this with each chunk it takes from the port; when Read is triggered by
    /// DataReceived, the call runs on the serial port's event thread rather than the UI thread.
    /// </summary>
    public ReadHandle read_callback;
    public delegate void ReadHandle(byte[] byteRead);
    SerialPort port_handle = new SerialPort();

    public UART()
    {

    }

    public bool IsOpen
    {
        get
        {
            return port_handle.IsOpen;
        }
    }
    
    #region Delay Function
    [DllImport("kernel32.dll")]//调用系统库，提供Delay功能
    static extern uint GetTickCount();
    public static void Delay(int ms)//毫秒级延时
    {
        uint _start = GetTickCount();
        // The elapsed time is an unsigned difference, so it stays correct when the tick count
        // wraps: start 0xFFFFFFF0 and now 0x10 give 0x20, which is 32 ms. The loop spins the CPU
        // for the whole wait.
        while ((GetTickCount() - _start) < ms)
        {

        }
    }
    #endregion

    #region COM list function

    //get list of current active COM ports
    public static IList<string> GetAllPorts()
    {
        // Only names are returned; GetAllPortsWithInfo adds description and hardware id.
        return SerialPort.GetPortNames();
    }

    //get list of COM ports with description and hardware id
    public static IList<string> GetAllPortsWithInfo()
    {
        // Each entry looks like "COM3|  description | hardware id", with two spaces after the
        // first bar and one around the second.
        List<PORT_INFO> list = list_ports();
        IList<string> str_list = new List<string>();
        foreach (PORT_INFO info in list)
        {
            string line = info.port_name + "|  " + info.description + " | " + info.hardware_id;
            str_list.Add(line);
        }
        return str_list;
    }
    #endregion

    #region querry pid and vid with win32 function
    /// <summary>
    /// Cast to IntPtr this becomes -1, the handle SetupDiGetClassDevs returns on failure.
    /// </summary>
    private const short INVALID_HANDLE_VALUE = -1;
    public const UInt32 DIGCF_DEFAULT = 0x00000001;    // only valid with DIGCF_DEVICEINTERFACE
    public const UInt32 DIGCF_PRESENT = 0x00000002;
    public const UInt32 DIGCF_ALLCLASSES = 0x00000004;
    public const UInt32 DIGCF_PROFILE = 0x00000008;
    public const UInt32 DIGCF_DEVICEINTERFACE = 0x00000010;
    /// <summary>
    /// Size in bytes of each property buffer, so at most 128 UTF-16 characters per property.
    /// </summary>
    private const int MAX_DEV_LEN = 256;

    private const int SPDRP_FRIENDLYNAME = 0x0000000C;  // FriendlyName (R/W)
    private const int SPDRP_DEVICEDESC = 0x00000000;  // DeviceDesc (R/W)
    private const int SPDRP_HARDWAREID = 0x00000001;  // HardwareID (R/W)

    private const int DICS_FLAG_GLOBAL = 0x00000001;  // open/create only global key
    /// <summary>
    /// Must match the native layout; cbSize has to be set to Marshal.SizeOf of the struct before
    /// SetupDiEnumDeviceInfo will fill it.
    /// </summary>
    public struct SP_DEVINFO_DATA
    {
        public UInt32 cbSize;
        public Guid ClassGuid;
        public UInt32 DevInst;
        public IntPtr Reserved;
    }

    [DllImport("SetupAPI.dll")]
    public static extern bool SetupDiEnumDeviceInfo(
    IntPtr DeviceInfoSet,
    UInt32 MemberIndex,
    ref SP_DEVINFO_DATA DeviceInterfaceData);

    [DllImport("SetupAPI.dll")]
    public static extern IntPtr SetupDiGetClassDevs(
        ref Guid ClassGuid,
        uint Enumerator,
        IntPtr hwndParent,
        uint Flags
    );

    [DllImport("SetupAPI.dll")]
    private static extern bool SetupDiDestroyDeviceInfoList(
    IntPtr DeviceInfoSet);

    [DllImport("setupapi.dll")]
    private static extern IntPtr SetupDiOpenDevRegKey(
        IntPtr DeviceInfoSet,
        ref SP_DEVINFO_DATA DeviceInfoData,
        UInt32 Scope,
        UInt32 HwProfile,
        UInt32 KeyType,
        UInt32 samDesired);

    /// <summary>
    /// RequiredSize is always passed as IntPtr.Zero here, so callers never learn how big a value
    /// is; a failed call leaves them with an all-zero buffer.
    /// </summary>
    [DllImport("setupapi.dll")]
    private static extern bool SetupDiGetDeviceRegistryPropertyW(
    IntPtr DeviceInfoSet,
    ref SP_DEVINFO_DATA DeviceInfoData,
    UInt32 Property,
    ref UInt32 PropertyRegDataType,
    byte[] PropertyBuffer,
    UInt32 PropertyBufferSize,
    IntPtr RequiredSize);

    /// <summary>
    /// GetStringValue calls this twice: once with a null buffer to learn type and size, then again
    /// to read the data.
    /// </summary>
    [DllImport("ADVAPI32.dll", CharSet = CharSet.Unicode, BestFitMapping = false, EntryPoint = "RegQueryValueEx")]
    internal static extern int RegQueryValueEx(
        IntPtr hKey,
        string lpValueName,
        int[] lpReserved,
        ref int lpType,
        [Out] byte[] lpData,
        ref int lpcbData);

    [DllImport("ADVAPI32.dll", EntryPoint = "RegCloseKey")]
    internal static extern int RegCloseKey(IntPtr handle);

    //获取指定GUID设备的信息
    public static List<PORT_INFO> list_ports()
    {
        // Walks the four device classes in order, pairing each with the flag at the same index.
        // For every present device it reads PortName from the device's registry key and skips
        // empty names, names containing "LPT" and names already found under an earlier class. For
        // each kept port it then reads friendly name, description and hardware id. Output order
        // follows class order, then enumeration order.
        Guid PortClass1 = new Guid("{4d36e978-e325-11ce-bfc1-08002be10318}");//USB转COM,USB转232串口
        Guid PortClass2 = new Guid("{4d36e96d-e325-11ce-bfc1-08002be10318}");//提示使用
        Guid PortClass3 = new Guid("{86E0D1E0-8089-11D0-9CE4-08003E301F73}");//各种串口
        Guid PortClass4 = new Guid("{2c7089aa-2e0e-11d1-b114-00c04fc2aae4}");
        List<PORT_INFO> retPortList = new List<PORT_INFO>();

        Guid[] arrayPortClass = new Guid[] { PortClass1, PortClass2, PortClass3, PortClass4 };
        UInt32[] flag = new UInt32[] { DIGCF_PRESENT, DIGCF_PRESENT, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE };
        List<string> lsPorts = new List<string>();
        for (int i = 0; i < arrayPortClass.Length; i++)
        {
            IntPtr pDevInfo = SetupDiGetClassDevs(ref arrayPortClass[i], 0, IntPtr.Zero, flag[i]);
            // A failed class query returns the ports gathered so far and skips the remaining
            // classes.
            if (pDevInfo == (IntPtr)INVALID_HANDLE_VALUE)
            {
                return retPortList;
            }

            // One struct is reused for every device; cbSize is set once, and each enumeration call
            // overwrites the other fields.
            SP_DEVINFO_DATA DeviceInfoData = new SP_DEVINFO_DATA();
            DeviceInfoData.cbSize = (UInt32)Marshal.SizeOf(DeviceInfoData);
            DeviceInfoData.DevInst = 0;
            DeviceInfoData.ClassGuid = System.Guid.Empty;
            DeviceInfoData.Reserved = IntPtr.Zero;

            UInt32 memberIndex = 0;
            // Post-increment makes the first call use index 0; the loop ends when enumeration
            // returns false past the last device.
            while (SetupDiEnumDeviceInfo(pDevInfo, memberIndex++, ref DeviceInfoData))
            {
                IntPtr pDevKey = SetupDiOpenDevRegKey(pDevInfo,
                   ref DeviceInfoData,
                   DICS_FLAG_GLOBAL,
                   0,
                   1/*DIREG_DEV*/,
                   0x20000 | 0x19/*KEY_READ*/);
                // GetStringValue returns null for a missing or non-string value, which the
                // IsNullOrEmpty test then rejects.
                string strPortName = GetStringValue(pDevKey, "PortName");
                RegCloseKey(pDevKey);
                // lsPorts holds names seen so far across all classes, so a port reported by two
                // classes appears only once.
                if (!string.IsNullOrEmpty(strPortName) && !strPortName.Contains("LPT") && lsPorts.IndexOf(strPortName) < 0)
                {
                    lsPorts.Add(strPortName);
                    // The friendly name is read into this buffer but no field of PORT_INFO is
                    // built from it.
                    Byte[] friendlyNameBuffer = new Byte[MAX_DEV_LEN];
                    UInt32 RegType = 0;
                    if (!SetupDiGetDeviceRegistryPropertyW(pDevInfo, ref DeviceInfoData,
                        SPDRP_FRIENDLYNAME, ref RegType, friendlyNameBuffer,
                        MAX_DEV_LEN, IntPtr.Zero))
                    {
                        friendlyNameBuffer = new Byte[MAX_DEV_LEN];
                    }

                    Byte[] descriptionBuffer = new Byte[MAX_DEV_LEN];
                    if (!SetupDiGetDeviceRegistryPropertyW(pDevInfo, ref DeviceInfoData,
                        SPDRP_DEVICEDESC, ref RegType, descriptionBuffer,
                        MAX_DEV_LEN, IntPtr.Zero))
                    {
                        descriptionBuffer = new Byte[MAX_DEV_LEN];
                    }

                    Byte[] hardwareIdBuffer = new Byte[MAX_DEV_LEN];
                    if (!SetupDiGetDeviceRegistryPropertyW(pDevInfo, ref DeviceInfoData,
                        SPDRP_HARDWAREID, ref RegType, hardwareIdBuffer,
                        MAX_DEV_LEN, IntPtr.Zero))
                    {
                        hardwareIdBuffer = new Byte[MAX_DEV_LEN];
                    }

                    PORT_INFO port_info_tmp;
                    // The registry string includes its terminator, for example "COM3\0", so only
                    // the text before the first NUL is kept.
                    port_info_tmp.port_name = strPortName.Split('\0').Length != 0 ? strPortName.Split('\0')[0] : "";
                    // Property buffers are decoded as UTF-16 to match the W API and cut at the
                    // first NUL. The hardware id property can hold several NUL-separated ids, and
                    // only the first one is kept.
                    string[] str_array = (new UnicodeEncoding()).GetString(descriptionBuffer).Split(new char[] { '\0' });
                    port_info_tmp.description = str_array.Length != 0 ? str_array[0] : "";
                    str_array = (new UnicodeEncoding()).GetString(hardwareIdBuffer).Split(new char[] { '\0' });
                    port_info_tmp.hardware_id = str_array.Length != 0 ? str_array[0] : "";
                    retPortList.Add(port_info_tmp);
                }
            }
            SetupDiDestroyDeviceInfoList(pDevInfo);
        }

        return retPortList;
    }

    /// <summary>
    /// The first query only fetches type and byte size into lpType and lpData. Data is read only
    /// when the type is 1, a plain registry string, and any non-zero status from the first query
    /// gives null. The decoded result keeps the terminator: "COM3" stored in 10 bytes comes back as
    /// "COM3\0", which list_ports trims.
    /// </summary>
    public static string GetStringValue(IntPtr hkey, string valName)
    {
        int lpType = 0;
        int lpData = 0;

        int retval = RegQueryValueEx(hkey, valName, null, ref lpType, null, ref lpData);
        if (retval == 0)
        {
            if (lpType == 1)
            {
                Byte[] buffer = new Byte[lpData];
                RegQueryValueEx(hkey, valName, null, ref lpType, buffer, ref lpData);
                return new UnicodeEncoding().GetString(buffer);
            }
        }
        return null;
    }
    #endregion

    public string PortName
    {
        get
        {
            return port_handle.PortName;
        }
    }
    public int BaudRate
    {
        get
        {
            return port_handle.BaudRate;
        }
    }
    public int DataBits
    {
        set
        {
            port_handle.DataBits = value;
        }
        get
        {
            return port_handle.DataBits;
        }
    }
    public StopBits StopBits
    {
        set
        {
            port_handle.StopBits = value;
        }
        get
        {
            return port_handle.StopBits;
        }
    }
    public Parity Parity
    {
        set
        {
            port_handle.Parity = value;
        }
        get
        {
            return port_handle.Parity;
        }
    }

    #region get the connection of vid and pid
    //获取指定pid和vid的COM端口号（一个设备有可能有两个COM口，指定的vid和pid可能返回两个COM口）
    public string[] GetCOMFromPIDVID(int pid, int vid)
    {
        // Both ids are formatted as four uppercase hex digits, so vid 1027 becomes "0403". A port
        // matches when both strings appear anywhere in its first hardware id, and one device can
        // yield two ports.
        List<PORT_INFO> list = list_ports();
        String vid_find = vid.ToString("X4");
        String pid_find = pid.ToString("X4");
        ArrayList str_list = new ArrayList();
        foreach (PORT_INFO info in list)
        {
            //如果该设备带有COM号，且为我们要找的VID号及设备号
            if (info.hardware_id.Contains(pid_find) && info.hardware_id.Contains(vid_find))
            {
                str_list.Add(info.port_name);
            }
        }
        return (string[])str_list.ToArray(typeof(string));//返回寻找到的PID,VID对应的端口
    }

    /// <summary>
    /// 获取指定pid和vid的COM端口号
    /// </summary>
    /// <param name="pid">串口通讯终端的PID</param>
    /// <param name="vid">串口通讯终端的VID</param>
    /// <returns>端口号列表(序列，一个PID VID对可以对应两个端口)</returns>
    public static IList<string> GetCOMFromPIDVID_New(int pid, int vid)
    {
        // Same matching as GetCOMFromPIDVID but static, returning an IList instead of an array.
        List<PORT_INFO> list = list_ports();
        String pid_find = pid.ToString("X4");
        String vid_find = vid.ToString("X4");
        IList<string> str_list = new List<string>();
        foreach (PORT_INFO info in list)
        {
            //如果该设备带有COM号，且为我们要找的VID号及设备号
            if (info.hardware_id.Contains(pid_find) && info.hardware_id.Contains(vid_find))
            {
                str_list.Add(info.port_name);
            }
        }
        return str_list;//返回寻找到的PID,VID对应的端口
    }
    #endregion

    #region COM read & write
    /// <summary>
    /// Behaves as a toggle. If the port is already open it is closed and false is returned without
    /// opening anything. Otherwise the name and baud rate are applied and the port opened, using
    /// whatever DataBits, StopBits and Parity were set beforehand. On any exception the handle is
    /// replaced by a new SerialPort, which discards those earlier settings, and false is returned.
    /// </summary>
    public bool ConnectPort(int baudRate, string portName)
    {
        if (port_handle.IsOpen)//if port is been connected
        {
            DisConnectPort();
        }
        else
        {
            try
            {
                port_handle.PortName = portName;
                port_handle.BaudRate = baudRate;
                port_handle.Open();
                // Handlers are attached only after a successful Open and removed by
                // DisConnectPort, so each connect and disconnect pair leaves exactly one
                // subscription.
                port_handle.DataReceived += Port_DataReceived;
                port_handle.ErrorReceived += Port_ErrorReceived;
                return true;
            }
            catch
            {
                port_handle = new SerialPort();
            }
        }
        return false;
    }

    public void DisConnectPort()
    {
        // Detaching before Close stops DataReceived from calling Read after the port is shut.
        port_handle.DataReceived -= Port_DataReceived;
        port_handle.ErrorReceived -= Port_ErrorReceived;
        port_handle.Close();
    }

    void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        Read();
    }

    /// <summary>
    /// Only the five listed error kinds produce a message; any other kind is ignored.
    /// </summary>
    void Port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
    {
        string err = "";
        switch (e.EventType)
        {
            case SerialError.Frame:
                err = "Framing error ";
                break;
            case SerialError.Overrun:
                err = "character-buffer overrun ";
                break;
            case SerialError.RXOver:
                err = "Input buffer overflow";
                break;
            case SerialError.RXParity:
                err = "parity error pada hardware";
                break;
            case SerialError.TXFull:
                err = "transmit data, namun output buffer sedang penuh";
                break;
            default:
                break;
        }
        if ("" != err)
        {
            msg(err + Environment.NewLine);
        }
    }

    /// <summary>
    /// Data sent while the port is closed is dropped without error and not recorded. Tx_buffer is
    /// appended only after the port write returns, so a throwing write records nothing.
    /// </summary>
    public void Write(byte[] buffer)//send data without frame
    {
        if (port_handle.IsOpen == false) return;//if port haven't be connected
        port_handle.Write(buffer, 0, buffer.Length);//send data
        Tx_buffer.AddRange(buffer);//record the sent data
    }

    /// <summary>
    /// Builds AA 55, a big-endian 16-bit length equal to payload length plus 2, the payload, and a
    /// big-endian 16-bit sum of every byte before it. For payload 01 02 the length is 4 and the sum
    /// is 0xAA+0x55+0x00+0x04+0x01+0x02 = 0x0106, so the frame is AA 55 00 04 01 02 01 06.
    /// </summary>
    public void Write_with_frame(byte[] buffer)//send data with frame
    {
        List<byte> lb = new List<byte>();
        lb.Add(0xAA);
        lb.Add(0x55);
        int len = buffer.Length + 2;
        // Only the low 16 bits of the length and of the sum survive the byte casts.
        lb.Add((byte)(len >> 8));//write data length
        lb.Add((byte)(len));//write data length
        lb.AddRange(buffer);
        int chksum = 0;
        foreach (byte c in lb)
        {
            chksum = chksum + c;
        }
        lb.Add((byte)(chksum >> 8));
        lb.Add((byte)(chksum));
        Write(lb.ToArray());
    }

    /// <summary>
    /// Takes only the bytes the port reports at this moment, appends them to Rx_buffer and passes
    /// the same array to read_callback. It returns the count; when none are waiting it returns 0
    /// and skips the callback.
    /// </summary>
    public int Read()
    {
        int bytesToRead = port_handle.BytesToRead;//get bytes length
        if (bytesToRead == 0) return bytesToRead;//if no bytes
        byte[] buffer = new byte[bytesToRead];
        port_handle.Read(buffer, 0, bytesToRead);//read data
        Rx_buffer.AddRange(buffer);//record the received data
        read_callback(buffer);//buffer包含received数据
        return bytesToRead;
    }

    #endregion
}
#endregion

namespace CyneTor
{
    #region Resource classes for embedded assets

    /// <summary>
    /// Holds a ResourceManager for the "CyneTor.Resource1" resources in this assembly, plus a
    /// culture that callers may set.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource1
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource1()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is created on the first read of ResourceManager and reused
                // afterwards.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CyneTor.Resource1", typeof(Resource1).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
    }

    /// <summary>
    /// Same lazy ResourceManager pattern as Resource1, bound to "CyneTor.Resource2".
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource2
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resource2()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CyneTor.Resource2", typeof(Resource2).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
    }
    #endregion
}

#region Project_Settings
namespace CyneTor.Properties
{
    /// <summary>
    /// Same lazy ResourceManager pattern, bound to "CyneTor.Properties.Resources".
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CyneTor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
    }
}
#endregion Project_Settings

namespace LM2RF_adapter
{
    #region Communication with hardware

    /// <summary>
    /// FullStops is in ascending order, which lets NextThreeStops stop after its third hit.
    /// </summary>
    internal static class ApertureLadder
    {
        private static readonly double[] FullStops = {
            1, 1.4, 2, 2.8, 4, 5.6, 8, 11, 16, 22, 32, 45, 64
        };

        /// <summary>
        /// Returns up to three stops strictly above value plus a 0.001 tolerance. 2.8 gives 4, 5.6
        /// and 8; 2.0 gives 2.8, 4 and 5.6; 45 gives only 64; and 64 or more gives an empty list.
        /// </summary>
        public static List<double> NextThreeStops(double value)
        {
            List<double> result = new List<double>();
            foreach (double stop in FullStops)
            {
                if (stop > value + 0.001)
                {
                    result.Add(stop);
                    if (result.Count == 3) break;
                }
            }
            return result;
        }
    }
    #region Communication protocal
    class CommandCodeDef
    {
        public CommandCodeDef()
        {
        }
    }
    #endregion Communication protocal
    #endregion
    #region Lens Data Addressing Reference
    /// <summary>
    /// Fields hold raw catalog text, with empty strings for missing values. The numeric values are
    /// parsed by NumberIn on every access and are null when the text has no number.
    /// </summary>
    internal sealed class LensCatalogRecord
    {
        public string Mount { get; set; }
        public string Category { get; set; }
        public string OfficialName { get; set; }
        public string FocalLength { get; set; }
        public string MaxAperture { get; set; }
        public double? FocalLengthValue { get { return LensCatalog.NumberIn(FocalLength); } }
        public double? MaximumApertureValue { get { return LensCatalog.NumberIn(MaxAperture); } }
        // The brand is the first word of the official name.
        public string Brand
        {
            get
            {
                // An empty name gives an empty brand. A name with no space, or one starting with a
                // space, is returned whole.
                if (string.IsNullOrEmpty(OfficialName)) return string.Empty;
                int space = OfficialName.IndexOf(' ');
                if (space <= 0) return OfficialName;
                return OfficialName.Substring(0, space);
            }
        }
        /// <summary>
        /// An empty or symbol-only query matches every record. Otherwise the whole normalized query
        /// is first tried as a substring of the normalized name. Failing that, the query is split
        /// on space, hyphen, slash and comma, and every non-empty term must appear. For "Lens 50mm
        /// f/1.4", normalized "lens50mmf14", the query "50 f1.4" fails as the whole "50f14" but
        /// passes as the terms "50" and "f14".
        /// </summary>
        public bool Matches(string query)
        {
            string normalized = LensCatalog.Normalize(query);
            if (normalized.Length == 0) return true;
            string full = LensCatalog.Normalize(OfficialName);
            if (full.IndexOf(normalized, StringComparison.Ordinal) >= 0) return true;
            string[] terms = query.Split(new char[]{' ','-','/',','}, StringSplitOptions.RemoveEmptyEntries);
            bool found = false;
            foreach (string term in terms)
            {
                string normalizedTerm = LensCatalog.Normalize(term);
                if (normalizedTerm.Length == 0) continue;
                found = true;
                if (full.IndexOf(normalizedTerm, StringComparison.Ordinal) < 0) return false;
            }
            return found;
        }
    }

    /// <summary>
    /// The shared instance loads the catalog once. Every query reads the same Records list, and the
    /// static helpers work without an instance.
    /// </summary>
    internal sealed class LensCatalog
    {
        /// <summary>
        /// Passing this empty mount to RecordsForMount returns every record.
        /// </summary>
        public const string AllMounts = "";
        public static readonly string[] MountOptions = new string[] {
            "Leica M", "Leica R", "Alpa 35", "ARRI S/B", "Canon FD", "Contax/Yashica", "EXA", "Konica AR",
            "Leica L39", "M42", "Minolta MD/MC", "Nikon F(Pre-AI/AI/AI-S)", "Olympus OM", "Other L39", "Pentax PK", "Zenit M39"
        };
        public static readonly string[] CategoryOrder = new string[] {
            "Leica M", "Zeiss ZM", "Voigtlander VM", "Other M", "Leica R", "Alpa 35",
            "ARRI S/B", "Canon FD", "Contax/Yashica", "EXA", "Konica AR", "Leica L39", "M42", "Minolta MD/MC",
            "Nikon F(Pre-AI/AI/AI-S)", "Olympus OM", "Other L39", "Pentax PK", "Zenit M39"
        };
        /// <summary>
        /// The first entry of MountOptions stands for a group, and expands to the first four
        /// categories of CategoryOrder. Every other mount is treated as a single category of the
        /// same name.
        /// </summary>
        private static readonly Dictionary<string, string[]> GroupedMounts = new Dictionary<string, string[]>(StringComparer.Ordinal) {
            { "Leica M", new string[] { "Leica M", "Zeiss ZM", "Voigtlander VM", "Other M" } }
        };
        public static string[] CategoriesInMount(string mount)
        {
            string[] members;
            // A mount with no group yields just itself, so "M42" gives { "M42" } and null gives an
            // array holding null.
            return GroupedMounts.TryGetValue(mount ?? string.Empty, out members) ? members : new string[] { mount };
        }
        private static LensCatalog instance;
        public static LensCatalog Shared { get { return instance ?? (instance = new LensCatalog()); } }
        /// <summary>
        /// An unknown or null category gets CategoryOrder.Length, which is 19, and so sorts after
        /// every listed category.
        /// </summary>
        public static int MountOrder(string category)
        {
            int index = Array.IndexOf(CategoryOrder, category ?? string.Empty);
            return index < 0 ? CategoryOrder.Length : index;
        }
        /// <summary>
        /// RecordsForMount returns this same list for an empty mount, so a caller changing that
        /// result changes the catalog.
        /// </summary>
        public List<LensCatalogRecord> Records { get; private set; }

        /// <summary>
        /// Null or empty text leaves the catalog empty. A root that is not an array, or a parse
        /// failure, is swallowed, keeping any records added before the failure.
        /// </summary>
        private LensCatalog()
        {
            Records = new List<LensCatalogRecord>();
            try
            {
                string json = EmbeddedAssets.ReadAllText("LensCatalog.json");
                if (string.IsNullOrEmpty(json)) return;
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    foreach (JsonElement item in document.RootElement.EnumerateArray())
                    {
                        LensCatalogRecord record = new LensCatalogRecord();
                        record.Mount = ReadString(item, "mount");
                        record.Category = ReadString(item, "category");
                        record.OfficialName = ReadString(item, "officialName");
                        record.FocalLength = ReadString(item, "focalLength");
                        record.MaxAperture = ReadString(item, "maxAperture");
                        Records.Add(record);
                    }
                }
            }
            catch (Exception) { }
        }

        private static string ReadString(JsonElement element, string name)
        {
            JsonElement value;
            // A missing property or a non-string value such as a JSON number becomes an empty
            // string, so a numeric focalLength leaves the record with no focal value.
            if (!element.TryGetProperty(name, out value) || value.ValueKind != JsonValueKind.String) return string.Empty;
            return value.GetString();
        }

        public List<LensCatalogRecord> RecordsForMount(string mount)
        {
            if (string.IsNullOrEmpty(mount)) return Records;
            string[] allowed = CategoriesInMount(mount);
            // Category comparison is exact and case-sensitive, and the filtered result is a new
            // list.
            return Records.Where(r => Array.IndexOf(allowed, r.Category) >= 0).ToList();
        }

        // The optional maximum-aperture value only moves exact matches to the
        // front; it does not hide other matches.
        public List<LensCatalogRecord> MatchingRecords(string focalLengthText)
        {
            // Searches all mounts, with no aperture preference and no name query.
            return MatchingRecords("", focalLengthText, null, null);
        }

        public List<LensCatalogRecord> MatchingRecords(string mount, string focalLengthText)
        {
            return MatchingRecords(mount, focalLengthText, null, null);
        }

        /// <summary>
        /// Returns an empty list when the focal text holds no number. Records match when their
        /// parsed focal length is within 0.001, and a range like "35-70mm" counts only as 35. The
        /// result is sorted by an exact aperture match first, then category order, brand and full
        /// name, ignoring case under the current culture.
        /// </summary>
        public List<LensCatalogRecord> MatchingRecords(string mount, string focalLengthText, string maximumApertureText, string query)
        {
            double? focal = NumberIn(focalLengthText);
            if (!focal.HasValue) return new List<LensCatalogRecord>();

            // A name filter is applied only when it leaves at least one match.
            var searched = RecordsForMount(mount)
                .Where(r => r.FocalLengthValue.HasValue && Math.Abs(r.FocalLengthValue.Value - focal.Value) < 0.001);
            if (!string.IsNullOrEmpty(query) && LensCatalog.Normalize(query).Length > 0)
            {
                // nameMatches is taken from the focal-length matches, so the name query only
                // narrows records that already match focal length.
                var nameMatches = searched.Where(r => r.Matches(query)).ToList();
                if (nameMatches.Count > 0) searched = nameMatches;
            }

            // "1:1.4" and "f/1.4" both give 1.4. Text with no number puts every record in the same
            // first key, so order falls to the later keys.
            double? aperture = NumberIn(maximumApertureText);
            return searched
                .OrderBy(r => aperture.HasValue && r.MaximumApertureValue.HasValue &&
                              Math.Abs(r.MaximumApertureValue.Value - aperture.Value) < 0.001 ? 0 : 1)
                .ThenBy(r => MountOrder(r.Category))
                .ThenBy(r => r.Brand, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(r => r.OfficialName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        public List<string> FocalLengthOptions(string mount)
        {
            // A mount with no records falls back to the whole catalog rather than returning
            // nothing.
            List<LensCatalogRecord> candidates = RecordsForMount(mount);
            if (candidates.Count == 0) candidates = Records;
            // Values are deduplicated and sorted numerically before formatting, and whole numbers
            // drop their decimals: 50, 35, 50 and 28.5 give "28.5", "35" and "50".
            return candidates
                .Select(r => r.FocalLengthValue)
                .Where(v => v.HasValue)
                .Select(v => v.Value)
                .Distinct()
                .OrderBy(v => v)
                .Select(v => v == Math.Floor(v) ? ((int)v).ToString(CultureInfo.InvariantCulture) : v.ToString(CultureInfo.InvariantCulture))
                .ToList();
        }

        // Search ignores spaces, hyphens and punctuation; 51 Summilux-M matches
        // "51 summilux m", "51-summiluxm" and "LEICA 51 Summilux-M".
        public static string Normalize(string value)
        {
            // Keeps only letters and digits, lowercased invariantly; "F/1.4 Lens" becomes
            // "f14lens", and null gives an empty string.
            if (string.IsNullOrEmpty(value)) return string.Empty;
            StringBuilder builder = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (char.IsLetterOrDigit(c)) builder.Append(char.ToLowerInvariant(c));
            }
            return builder.ToString();
        }

        // Extracts a readback's numeric value; variable ranges use their lower
        // value while a ratio such as "1:2.0" yields the denominator 2.0.
        public static double? NumberIn(string value)
        {
            // Digits and dots build up a piece, and the first other character after a piece ends
            // it and is stored as that piece's separator. Normally the first piece is parsed, so
            // "35-70mm" gives 35 and "f/2.8" gives 2.8.
            if (string.IsNullOrEmpty(value)) return null;
            List<string> pieces = new List<string>();
            List<char> separators = new List<char>();
            StringBuilder current = new StringBuilder();
            foreach (char c in value)
            {
                if (char.IsDigit(c) || c == '.') current.Append(c);
                else if (current.Length > 0)
                {
                    pieces.Add(current.ToString()); current.Clear(); separators.Add(c);
                }
                else if (pieces.Count > 0 && separators.Count < pieces.Count) separators.Add(c);
            }
            if (current.Length > 0) pieces.Add(current.ToString());
            if (pieces.Count == 0) return null;
            string chosen = pieces[0];
            // Only an exact "1" directly followed by ':' or '/' switches to the second piece. "1 :
            // 2" keeps 1, since its separator is a space, and "1.0:2" keeps 1.0.
            if (pieces.Count >= 2 && chosen == "1" && separators.Count > 0 && (separators[0] == ':' || separators[0] == '/')) chosen = pieces[1];
            double parsed;
            // A piece that is not a valid number, such as "1.2.3", gives null instead of throwing.
            return double.TryParse(chosen, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ? parsed : (double?)null;
        }
    }
    #endregion Lens Data Addressing Reference
}
