/*
 * Declares rfapi.dll entry points with StdCall and the device handle typed as IntPtr; the class
 * holds no state or managed logic of its own. usb_ic_init, usb_auto_init, usb_select_reader and
 * rf_init return that handle. Every other declaration takes it as its first argument, except
 * usb_get_reader_list, rf_encrypt, rf_decrypt, lib_ver, hex_a, a_hex and Set_Reader_Mode. Several
 * names also appear in D8Class with other parameter types, so handles, addresses and serial
 * buffers from the two classes are not interchangeable. Most calls return a short status for the
 * caller to check.
 */
using System;
using System.Runtime.InteropServices;

namespace Elvator.Util.Card
{
    /// <summary>
    /// With no access modifier the class is internal to its assembly; it is not static, but every
    /// member is.
    /// </summary>
    class RFClass
    {
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr usb_ic_init();
        /// <summary>
        /// usb_auto_init and usb_ic_init take no arguments, so nothing on the managed side chooses
        /// the device they open.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr usb_auto_init();
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short usb_ic_exit(IntPtr icdev);
        /// <summary>
        /// Both arrays are passed as pointers with no length, so the caller must allocate them
        /// large enough before the call; native code writes through them.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]      
        public static extern short usb_get_reader_list([MarshalAs(UnmanagedType.LPArray)]byte[] reader_list, [MarshalAs(UnmanagedType.LPArray)]byte[] reader_count);
        /// <summary>
        /// The reader number is a single byte, so only values 0 through 255 can be passed.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr usb_select_reader(byte reader_number);
        /// <summary>
        /// D8Class.rf_init returns int, but this declaration returns the handle at full pointer
        /// width.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr rf_init(short port, int baud);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_exit(IntPtr icdev);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_config(IntPtr icdev, Byte _Mode, Byte _Baud);

        /// <summary>
        /// rf_request and rf_request_std share one signature; TagType is a UInt16 array passed by
        /// pointer so that native code can write into it.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_request(IntPtr icdev, Byte _Mode, [MarshalAs(UnmanagedType.LPArray)]UInt16[] TagType);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_request_std(IntPtr icdev, Byte _Mode, [MarshalAs(UnmanagedType.LPArray)]UInt16[] TagType);
        /// <summary>
        /// _Snr is an array here but a plain UInt32 in rf_select, so a value taken from this array
        /// must be read out of it before it is passed there.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_anticoll(IntPtr icdev, byte _Bcnt, [MarshalAs(UnmanagedType.LPArray)]UInt32[] _Snr);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_select(IntPtr icdev, UInt32 _Snr, [MarshalAs(UnmanagedType.LPArray)]Byte[] _Size);

        /// <summary>
        /// _SecNr is a Byte here, while D8Class declares it as int.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_authentication(IntPtr icdev, Byte _Mode, Byte _SecNr);

        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_halt(IntPtr icdev);
        /// <summary>
        /// _Adr is a Byte, so block addresses above 255 cannot be passed. D8Util's sector * 4 +
        /// piece gives 63 for sector 15, piece 3, which fits.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_read(IntPtr icdev, Byte _Adr, [MarshalAs(UnmanagedType.LPArray)]Byte[] _Data);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_read_hex(IntPtr icdev, Byte _Adr, [MarshalAs(UnmanagedType.LPArray)]Byte[] _Data);
        /// <summary>
        /// Neither rf_write nor rf_write_hex takes a length. D8Util pads its data to 16 bytes
        /// before calling its own rf_write for the same reason.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_write(IntPtr icdev, Byte _Adr, [MarshalAs(UnmanagedType.LPArray)]Byte[] _Data);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_write_hex(IntPtr icdev, Byte _Adr, [MarshalAs(UnmanagedType.LPArray)]Byte[] _Data);
        /// <summary>
        /// rf_load_key and rf_loadkey, and their _hex forms, have identical signatures, so the
        /// compiler cannot catch a call to the wrong one; only the export name decides which native
        /// function runs.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_load_key(IntPtr icdev, Byte _Mode, Byte _SecNr, [MarshalAs(UnmanagedType.LPArray)]Byte[] _NKey);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_load_key_hex(IntPtr icdev, Byte _Mode, Byte _SecNr, [MarshalAs(UnmanagedType.LPArray)]Byte[] _NKey);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_loadkey(IntPtr icdev, Byte _Mode, Byte _SecNr, [MarshalAs(UnmanagedType.LPArray)]Byte[] _NKey);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_loadkey_hex(IntPtr icdev, Byte _Mode, Byte _SecNr, [MarshalAs(UnmanagedType.LPArray)]Byte[] _NKey);
        /// <summary>
        /// rf_increment, rf_decrement, rf_initval and rf_decrement_transfer take a UInt32 value
        /// with a Byte address. The _ml forms take a ushort value and no address.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_increment(IntPtr icdev, Byte _Adr, UInt32 _Value);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_decrement(IntPtr icdev, Byte _Adr, UInt32 _Value);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_decrement_ml(IntPtr icdev, ushort _Value);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_restore(IntPtr icdev, Byte _Adr);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_transfer(IntPtr icdev, Byte _Adr);
        /// <summary>
        /// This rf_card writes the serial into a UInt32 array, whereas D8Class declares the same
        /// export with a byte array, which D8Util sizes at 5 bytes.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_card(IntPtr icdev, Byte _Mode, [MarshalAs(UnmanagedType.LPArray)]UInt32[] _Snr);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_initval(IntPtr icdev, Byte _Adr, UInt32 _Value);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_initval_ml(IntPtr icdev, ushort _Value);
        /// <summary>
        /// rf_readval returns through a UInt32 array and rf_readval_ml through a ushort array,
        /// matching the value widths of the _ml and non-_ml calls above.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_readval(IntPtr icdev, Byte _Adr, [MarshalAs(UnmanagedType.LPArray)]UInt32[] _Value);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_readval_ml(IntPtr icdev, [MarshalAs(UnmanagedType.LPArray)]ushort[] _Value);

        /// <summary>
        /// Two key arrays go by pointer, with five single bytes passed by value between them in the
        /// order _B0, _B1, _B2, _B3, _Bk; swapping any two of these still compiles.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_changeb3(IntPtr icdev, Byte _SecNr, [MarshalAs(UnmanagedType.LPArray)]byte[] _KeyA, byte _B0, byte _B1, byte _B2, byte _B3, byte _Bk, [MarshalAs(UnmanagedType.LPArray)]byte[] _KeyB);

        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_get_status(IntPtr icdev, [MarshalAs(UnmanagedType.LPArray)]byte[] _Status);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_clr_control_bit(IntPtr icdev, Byte _b);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_set_control_bit(IntPtr icdev, Byte _b);
        /// <summary>
        /// rf_reset and rf_beep take _Msec as an unsigned 16-bit value, so the largest is 65535;
        /// D8Util passes 50 to its rf_beep.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_reset(IntPtr icdev, ushort _Msec);

        /// <summary>
        /// In rf_HL_decrement and rf_HL_increment, _Value and _Snr go in by value, while _NValue
        /// and _NSnr are caller-allocated arrays that native code writes through.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_HL_decrement(IntPtr icdev, Byte _Mode, Byte _SecNr, UInt32 _Value, UInt32 _Snr, [MarshalAs(UnmanagedType.LPArray)]UInt32[] _NValue, [MarshalAs(UnmanagedType.LPArray)]UInt32[] _NSnr);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_HL_increment(IntPtr icdev, Byte _Mode, Byte _SecNr, UInt32 _Value, UInt32 _Snr, [MarshalAs(UnmanagedType.LPArray)]UInt32[] _NValue, [MarshalAs(UnmanagedType.LPArray)]UInt32[] _NSnr);
        /// <summary>
        /// rf_HL_write and rf_HL_writehex take _Snr as an array, while rf_HL_read and rf_HL_readhex
        /// take it by value and write through _NSnr, so the read and write forms are not called the
        /// same way.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_HL_write(IntPtr icdev, Byte _Mode, Byte _Adr, [MarshalAs(UnmanagedType.LPArray)]UInt32[] _Snr, [MarshalAs(UnmanagedType.LPArray)]Byte[] _Data);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_HL_writehex(IntPtr icdev, Byte _Mode, Byte _Adr, [MarshalAs(UnmanagedType.LPArray)]UInt32[] _Snr, [MarshalAs(UnmanagedType.LPArray)]Byte[] _Data);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_HL_read(IntPtr icdev, Byte _Mode, Byte _Adr, UInt32 _Snr, [MarshalAs(UnmanagedType.LPArray)]Byte[] _Data, [MarshalAs(UnmanagedType.LPArray)]UInt32[] _NSnr);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_HL_readhex(IntPtr icdev, Byte _Mode, Byte _Adr, UInt32 _Snr, [MarshalAs(UnmanagedType.LPArray)]Byte[] _Data, [MarshalAs(UnmanagedType.LPArray)]UInt32[] _NSnr);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_HL_initval(IntPtr icdev, Byte _Mode, Byte _SecNr, UInt32 _Value, [MarshalAs(UnmanagedType.LPArray)]UInt32[] _Snr);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_beep(IntPtr icdev, ushort _Msec);
        /// <summary>
        /// disp_len is the only size passed alongside disp_str, since the array carries none across
        /// the call.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_disp8(IntPtr icdev, short disp_len, [MarshalAs(UnmanagedType.LPArray)]byte[] disp_str);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_disp(IntPtr icdev, Byte pt_mode, ushort digit);
        /// <summary>
        /// rf_encrypt and rf_decrypt take no handle. msgLen is a ushort, so one call cannot
        /// describe more than 65535 bytes, and ptrDest is allocated by the caller.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_encrypt([MarshalAs(UnmanagedType.LPArray)]byte[] key, [MarshalAs(UnmanagedType.LPArray)]byte[] ptrSource, ushort msgLen, [MarshalAs(UnmanagedType.LPArray)]byte[] ptrDest);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_decrypt([MarshalAs(UnmanagedType.LPArray)]byte[] key, [MarshalAs(UnmanagedType.LPArray)]byte[] ptrSource, ushort msgLen, [MarshalAs(UnmanagedType.LPArray)]byte[] ptrDest);

        /// <summary>
        /// rf_HL_authentication takes the serial by value, unlike rf_HL_write, which takes it as an
        /// array.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_HL_authentication(IntPtr icdev, Byte reqmode, UInt32 snr, Byte authmode, Byte secnr);
        /// <summary>
        /// offset and lenth are shorts, each at most 32767; the array carries no size across the
        /// call, so lenth is the only count passed with it.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_srd_eeprom(IntPtr icdev, short offset, short lenth, [MarshalAs(UnmanagedType.LPArray)]byte[] rec_buffer);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_swr_eeprom(IntPtr icdev, short offset, short lenth, [MarshalAs(UnmanagedType.LPArray)]byte[] send_buffer);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]

        public static extern short rf_srd_snr(IntPtr icdev, short lenth, [MarshalAs(UnmanagedType.LPArray)]byte[] rec_buffer);
        /// <summary>
        /// rf_check_write and rf_check_writehex take the serial, authmode and address by value and
        /// the data by pointer, all in a single declaration.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_check_write(IntPtr icdev, UInt32 Snr, Byte authmode, Byte Adr, [MarshalAs(UnmanagedType.LPArray)]byte[] _data);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_check_writehex(IntPtr icdev, UInt32 Snr, Byte authmode, Byte Adr, [MarshalAs(UnmanagedType.LPArray)]byte[] _data);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_authentication_2(IntPtr icdev, Byte _Mode, Byte KeyNr, Byte Adr);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_decrement_transfer(IntPtr icdev, Byte Adr, UInt32 _Value);

        /// <summary>
        /// rf_setport sends one byte by value, while rf_getport writes into an array whose size the
        /// caller chooses.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_setport(IntPtr icdev, byte _Byte);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_getport(IntPtr icdev, [MarshalAs(UnmanagedType.LPArray)]byte[] receive_data);
        /// <summary>
        /// The time calls pass a byte array with no length, so nothing on the managed side checks
        /// its size; the hex forms share the same signatures.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_gettime(IntPtr icdev, [MarshalAs(UnmanagedType.LPArray)]byte[] time);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_gettimehex(IntPtr icdev, [MarshalAs(UnmanagedType.LPArray)]byte[] time);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_settime(IntPtr icdev, [MarshalAs(UnmanagedType.LPArray)]byte[] time);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_settimehex(IntPtr icdev, [MarshalAs(UnmanagedType.LPArray)]byte[] time);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_setbright(IntPtr icdev, byte bright);


        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_ctl_mode(IntPtr icdev, byte mode);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_disp_mode(IntPtr icdev, byte mode);

        /// <summary>
        /// lib_ver takes no handle, so it needs no opened device handle to be called.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short lib_ver([MarshalAs(UnmanagedType.LPArray)]byte[] str_ver);
        /// <summary>
        /// hex_a and a_hex take IntPtr here, where D8Class.hex_a takes byte arrays, so callers must
        /// supply unmanaged or pinned memory (for example from Marshal.AllocHGlobal) and free it
        /// afterwards.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short hex_a(IntPtr hex, IntPtr a, byte length);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short a_hex(IntPtr a, [MarshalAs(UnmanagedType.LPArray)]byte[] hex, byte len);
        /// <summary>
        /// Each _rst call fills one caller-sized buffer, and each _trn call takes a send array and
        /// a receive array. All of these go by pointer without lengths.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_sam_rst(IntPtr icdev, byte baud, [MarshalAs(UnmanagedType.LPArray)]byte[] samack);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_sam_trn(IntPtr icdev, [MarshalAs(UnmanagedType.LPArray)]byte[] samblock, [MarshalAs(UnmanagedType.LPArray)]byte[] recv);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_sam_off(IntPtr icdev);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_cpu_rst(IntPtr icdev, byte baud, [MarshalAs(UnmanagedType.LPArray)]byte[] cpuack);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_cpu_trn(IntPtr icdev, [MarshalAs(UnmanagedType.LPArray)]byte[] cpublock, [MarshalAs(UnmanagedType.LPArray)]byte[] recv);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_pro_rst(IntPtr icdev, [MarshalAs(UnmanagedType.LPArray)]byte[] _Data);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_pro_trn(IntPtr icdev, [MarshalAs(UnmanagedType.LPArray)]byte[] problock, [MarshalAs(UnmanagedType.LPArray)]byte[] recv);


        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_pro_halt(IntPtr icdev);
        /// <summary>
        /// Set_Reader_Mode takes no handle and returns void, so there is no status to check after
        /// it.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void Set_Reader_Mode(byte _Mode);
        /// <summary>
        /// rf_get_snr returns the serial through a byte array, a different shape from the UInt32
        /// arrays used by rf_card and rf_anticoll here.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_get_snr(IntPtr icdev, [MarshalAs(UnmanagedType.LPArray)]byte[] _Snr);
        /// <summary>
        /// The key array comes before _SecNr, the reverse of D8Class.rf_authentication_key, where
        /// the key is the last argument.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_authentication_3(IntPtr icdev, Byte _Mode, [MarshalAs(UnmanagedType.LPArray)]byte[] Key, Byte _SecNr);


    }
}
