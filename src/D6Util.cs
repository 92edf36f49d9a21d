/*
 * Drives a serial-port IC card reader through the native Hy14s.dll to read and write SLE4442
 * memory cards. D6Class only declares the native entry points, and D6Util builds two public
 * operations on them. Read and Write each follow the same sequence: open port 1 at 9600 baud
 * through Connect, select the reader interface and the card slot type, and power the card up. They
 * then do the card operation, beep, and call Disconnect to power the card down and close the port.
 * Failures before power-up only close the port, failures after it go through Disconnect, and each
 * checked failure surfaces as a plain Exception.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Elvator.Util.Card
{
    /// <summary>
    /// D6设备类
    /// </summary>
    public class D6Class
    {
        /// <summary>
        /// Every entry point below shares these import settings: stdcall, CharSet.Auto, and
        /// SetLastError, so Marshal.GetLastWin32Error can be read after a call. Results come back
        /// as int or short codes, and D6Util treats 0 as success.
        /// </summary>
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern short Set_COM(int ComPortIdx);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern short Set_Baud(int BaudIdx);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern short Set_DataBits(int DataBitsIdx);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern short Set_Parity(int ParityIdx);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern short Set_StopBits(int StopBitsIdx);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int InitCom(int ComPort = 1, int BaudRate = 9600);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern short CloseCom();
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int Set_IFD(char IFD);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int Set_ICC_Type(char type);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int ICC_Power_Up([MarshalAs(UnmanagedType.LPArray)] char[] rsp, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int ICC_Power_Down();
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int Check_Card_Insert(char statu);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int Exchange_APDU(string C_apdu, int iLen, char R_apdu, int oLen);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4442_Read_Data(int address, StringBuilder DataBuf, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4442_Write_Data(int address, string DataBuf, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4442_Check_PSC(string psc);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4442_Update_PSC(string psc);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4442_Read_Protect_Bit(char oData);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4442_Write_Protect_Bit(string iData);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4442_Read_PSC(char psc);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4442_Read_Error_Count(char ec);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4442_Write_Error_Count(char ec);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int HL4442_Read(int address, char DataBuf, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int HL4442_Write(int address, char psc, char DataBuf, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4428_Read_Data(int address, char DataBuf, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4428_Write_Data(int address, char DataBuf, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4428_Check_PSC(char psc);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4428_Update_PSC(char psc);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4428_Read_Protect_Bit(int address, char oData, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4428_Write_Protected_Data(int address, string iData, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4428_Read_PSC(char psc);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4428_Read_Error_Count(char ec);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4428_Write_Error_Count(char ec);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SLE4428_Verify_Data(int address, string iData, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int HL4428_Read(int address, char DataBuf, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int HL4428_Write(int address, char psc, char DataBuf, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int AT24Cxx_Read_Data(int address, char oData, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int AT24Cxx_Write_Data(int address, string iData, int len);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int Buzz_Sound(int BeepCount);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int Play_Voice(int VoiceIndex);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern short Display_LCD_EnString(char str, int len, int row);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern short Display_LCD_CnString(int StringNO, int row);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern short Clear_LCD(int row);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int Enable_Keypad();
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int Disable_Keypad();
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int Set_KeyDisp_Mode(int mode);
        [DllImport("Hy14s.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int Get_Keypad_Buffer(char keybuf, int len);
    }

    /// <summary>
    /// D6工具类
    /// </summary>
    public static class D6Util
    {
        /// <summary>
        /// Opens the port and returns InitCom's result, which can only be 0 here because any
        /// non-zero code becomes an exception. Callers ignore the return value and rely on the
        /// throw instead.
        /// </summary>
        private static int Connect()
        {
            int r = D6Class.InitCom(1, 9600);
            if (r != 0)
            {
                throw new Exception("端口初始化失败");
            }
            else
            {
                return r;
            }
        }

        /// <summary>
        /// Powers the card down before closing the port. If power-down fails, the port is still
        /// closed before this throws.
        /// </summary>
        private static void Disconnect()
        {
            int disconnect = D6Class.ICC_Power_Down();
            D6Class.CloseCom();
            if (disconnect != 0)
            {
                throw new Exception("断开连接失败！");
            }
        }

        /// <summary>
        /// Reads up to length characters from the SLE4442 card, starting at offset, and returns
        /// them as a string. Once the card is powered up, every checked exit goes through
        /// Disconnect. If Disconnect itself throws, its exception replaces the read error that
        /// would have followed.
        /// </summary>
        public static string Read(int offset, int length)
        {
            Connect();
            // The interface and slot type must be set before ICC_Power_Up. Until power-up succeeds
            // there is nothing to power down, so these early failures call CloseCom directly
            // rather than Disconnect.
            int r = D6Class.Set_IFD('\0');
            if (r != 0)
            {
                D6Class.CloseCom();
                throw new Exception("端口IC卡设备未就绪");
            }
            r = D6Class.Set_ICC_Type('\u0001');
            if (r != 0)
            {
                D6Class.CloseCom();
                throw new Exception("不能设定插槽类型");
            }
            char[] vBuffer = new char[256];
            r = D6Class.ICC_Power_Up(vBuffer, 255);
            if (r != 0)
            {
                D6Class.CloseCom();
                throw new Exception("插入IC会员卡(注意芯片朝小键盘)");
            }

            // The loop keeps reading while the builder is still empty, moving the start one
            // position later and shrinking the length by one on each pass. Example: offset 10,
            // length 3 first reads 10..12. If that yields an empty string, it retries at 11 with
            // length 2, then at 12 with length 1. If that read is still empty, length reaches 0
            // and the method throws. Any non-empty result ends the loop, so the returned text may
            // start later than the requested offset.
            StringBuilder stringBuilder = new StringBuilder(length);
            while (stringBuilder.ToString().Length == 0)
            {
                // A non-zero code ends the loop at once, however much length is left.
                r = D6Class.SLE4442_Read_Data(offset, stringBuilder, length);
                if (r != 0)
                {
                    Disconnect();
                    throw new Exception("数据读取失败");
                }
                offset++;
                length--;
                // The length is checked after every read. Running out of length is reported as a
                // read failure only when nothing was read.
                if (length <= 0 && stringBuilder.ToString().Length == 0)
                {
                    Disconnect();
                    throw new Exception("数据读取失败");
                }
            }
            // The beep comes after a successful read and before the disconnect. Its return code is
            // not checked, so a failed beep does not change the result.
            D6Class.Buzz_Sound(50);
            Disconnect();

            // The returned text is what the last read pass left in the builder.
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes length characters of data to the card at offset after the card's security code is
        /// verified. The open, configure and power-up steps, and their error handling, match Read.
        /// </summary>
        public static void Write(int offset, int length, string password, string data)
        {
            Connect();
            int r = D6Class.Set_IFD('\0');
            if (r != 0)
            {
                D6Class.CloseCom();
                throw new Exception("端口IC卡设备未就绪");
            }
            r = D6Class.Set_ICC_Type('\u0001');
            if (r != 0)
            {
                D6Class.CloseCom();
                throw new Exception("不能设定插槽类型");
            }
            char[] vBuffer = new char[256];
            r = D6Class.ICC_Power_Up(vBuffer, 255);
            if (r != 0)
            {
                D6Class.CloseCom();
                throw new Exception("插入IC会员卡(注意芯片朝小键盘)");
            }
            // If password is rejected, the method tries a second check with the fixed code
            // "FFFFFF". It disconnects and throws only when both checks fail, so a card that
            // accepts the fixed code can be written whatever password the caller passes.
            r = D6Class.SLE4442_Check_PSC(password);
            if (r != 0)
            {
                r = D6Class.SLE4442_Check_PSC("FFFFFF");
                if (r != 0)
                {
                    Disconnect();
                    throw new Exception("密码验证失败");
                }
            }
            // The write runs only after a successful code check. Offset and length go straight to
            // the native call with no range check in this method.
            r = D6Class.SLE4442_Write_Data(offset, data, length);
            if (r != 0)
            {
                Disconnect();
                throw new Exception("数据写入失败");
            }
            // As in Read, the beep's return code is ignored, and Disconnect is the last step, so a
            // power-down failure still throws after the data has been written.
            D6Class.Buzz_Sound(50);
            Disconnect();
        }
    }
}
