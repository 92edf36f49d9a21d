/*
 * Reads or writes one 16-byte block on a card through rfapi.dll, opening a reader connection at
 * the start of each call and closing it before returning. Read and Write follow the same sequence:
 * Connect, rf_card to find a card, authentication of the sector (with the password bytes, or
 * without a key when password is null), the block transfer at sector * 4 + piece, then rf_halt,
 * rf_beep and Disconnect. A nonzero status from card detection, authentication or the transfer
 * closes the reader and throws. The handle lives only in locals, so calls share no state.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Elvator.Util.Card
{
    /// <summary>
    /// D8设备类
    /// </summary>
    public class D8Class
    {
        /// <summary>
        /// StdCall declarations of rfapi.dll for D8Util. The handle returned by rf_init is kept in
        /// an int, and calls that D8Util checks treat a return of 0 as success.
        /// </summary>
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int rf_init(short port, int baud);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_exit(int icdev);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_get_status(int icdev, [MarshalAs(UnmanagedType.LPArray)]byte[] _Status);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_card(int icdev, Byte _Mode, [MarshalAs(UnmanagedType.LPArray)]byte[] _Snr);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short hex_a([MarshalAs(UnmanagedType.LPArray)]byte[] hex, [MarshalAs(UnmanagedType.LPArray)]byte[] a, byte length);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_authentication(int icdev, Byte _Mode, int _SecNr);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_authentication_key(int icdev, Byte _Mode, int _SecNr, [MarshalAs(UnmanagedType.LPArray)]byte[] _Key);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_read(int icdev, int _Adr, [MarshalAs(UnmanagedType.LPArray)]byte[] _Data);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_write(int icdev, int _Adr, [MarshalAs(UnmanagedType.LPArray)]byte[] _Data);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_halt(int icdev);
        [DllImport("rfapi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern short rf_beep(int icdev, ushort _Msec);
    }

    /// <summary>
    /// D8机读卡库
    /// </summary>
    public static class D8Util
    {
        /// <summary>
        /// Opens the reader on port 0 at 115200 and returns its handle. A handle of 0 or less
        /// throws before the caller holds anything it would have to close. The status query fills a
        /// 30-byte buffer, and neither that buffer nor the query's return code is examined.
        /// </summary>
        static int Connect()
        {
            var icdev = D8Class.rf_init(0, 115200);
            if (icdev > 0)
            {
                byte[] _Text = new byte[30];
                D8Class.rf_get_status(icdev, _Text);
            }
            else
            {
                throw new Exception("读卡器连接失败！");
            }
            return icdev;
        }

        /// <summary>
        /// Throws when rf_exit returns nonzero. On the error paths of Read and Write this runs
        /// before their own throw, so if closing also fails, this message is the one the caller
        /// gets.
        /// </summary>
        static void Disconnect(int icdev)
        {
            var status = D8Class.rf_exit(icdev);
            if (status != 0)
            {
                throw new Exception("断开连接失败！");
            }
        }
        /// <summary>
        ///  D8机读卡
        /// </summary>
        /// <param name="sector">扇区</param>
        /// <param name="piece">块</param>
        /// <param name="password">密码</param>
        /// <returns></returns>
        public static string Read(int sector, int piece, string password)
        {
            var icdev = Connect();
            byte[] _sn = new byte[5];
            //寻卡
            var st = D8Class.rf_card(icdev, 0, _sn);
            if (st != 0)
            {
                Disconnect(icdev);
                throw new Exception("读卡失败,请重新放置");
            }
            byte[] hexSn = new byte[8];
            D8Class.hex_a(_sn, hexSn, 4);
            //密码校验
            if (password != null)
            {
                // An empty password is not null, so it still takes this branch and sends a
                // zero-length key. No length is passed with the key, so its size is whatever
                // Encoding.Default produces for the string.
                var key = Encoding.Default.GetBytes(password);
                //验证密码
                st = D8Class.rf_authentication_key(icdev, 0, sector, key);
            }
            else
            {
                //验证密码
                st = D8Class.rf_authentication(icdev, 0, sector);
            }
            if (st != 0)
            {
                Disconnect(icdev);
                throw new Exception("密码验证失败");
            }
            // Only the 16 bytes of the block are decoded; zero bytes in the block come back as
            // '\0' characters in the returned string.
            var ndata = new byte[32];
            // Blocks are addressed absolutely, four per sector: sector 2, piece 1 gives 9. piece
            // is not range-checked, so sector 2, piece 4 gives 12, the same block as sector 3,
            // piece 0.
            st = D8Class.rf_read(icdev, sector * 4 + piece, ndata);
            if (st != 0)
            {
                Disconnect(icdev);
                throw new Exception("数据读取失败");
            }
            // Encoding.Default depends on the runtime and system settings, and Write encodes with
            // the same property, so text round-trips only when both run under the same setting.
            var rdata = Encoding.Default.GetString(ndata, 0, 16);
            // The return codes of rf_halt and rf_beep are not checked, so a failure in either
            // still returns the data.
            D8Class.rf_halt(icdev);

            D8Class.rf_beep(icdev, 50);
            Disconnect(icdev);
            return rdata;
        }
        /// <summary>
        ///  D8机写卡
        /// </summary>
        /// <param name="sector">扇区</param>
        /// <param name="password">密码</param>
        /// <returns></returns>
        public static void Write(int sector, int piece, string password, string data)
        {
            var icdev = Connect();
            byte[] _sn = new byte[5];
            //寻卡
            var st = D8Class.rf_card(icdev, 0, _sn);
            if (st != 0)
            {
                Disconnect(icdev);
                throw new Exception("读卡失败,请重新放置");
            }
            //密码校验
            if (password != null)
            {
                // The key rules match Read: an empty password sends a zero-length key, and only
                // null selects authentication without a key.
                var key = Encoding.Default.GetBytes(password);
                //验证密码
                st = D8Class.rf_authentication_key(icdev, 0, sector, key);
            }
            else
            {
                //验证密码
                st = D8Class.rf_authentication(icdev, 0, sector);
            }
            if (st != 0)
            {
                Disconnect(icdev);
                throw new Exception("密码验证失败");
            }
            // Data shorter than a block is padded with zero bytes to 16, since rf_write writes a
            // whole block. Longer data is passed as it is, and only its first 16 bytes are written.
            var ndata = Encoding.Default.GetBytes(data);
            // For example, "AB" encodes to 2 bytes and goes out as those 2 bytes followed by 14
            // zero bytes.
            if (ndata.Length < 16) Array.Resize(ref ndata, 16);
            st = D8Class.rf_write(icdev, sector * 4 + piece, ndata);
            if (st != 0)
            {
                Disconnect(icdev);
                throw new Exception("数据写入失败");
            }
            // As in Read, the halt and beep statuses are ignored, so once rf_write returns 0, the
            // method throws only if Disconnect fails.
            D8Class.rf_halt(icdev);

            D8Class.rf_beep(icdev, 50);
            Disconnect(icdev);
        }
    }
}
