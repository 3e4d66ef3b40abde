/*
 * Wraps an LZO compressor for byte arrays and for strings, which are carried as Base64 of their
 * compressed UTF-8 bytes. It also packs bytes two at a time into UTF-16 chars behind a leading
 * parity flag. The string Out reverses the string In when it is given that method's output.
 */
using Simplicit.Net.Lzo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;


namespace GardeLio
{
    public class LZO
    {

        /// <summary>
        /// One compressor instance is shared by every call of In and Out.
        /// </summary>
        public static LZOCompressor z = new LZOCompressor();
        public static byte[] In(byte[] byts)
        {
            return LZO.z.Compress(byts);
        }

        public static byte[] Out(byte[] byts)
        {
            return LZO.z.Decompress(byts);
        }

        /// <summary>
        /// Any failure is shown in a message box and turns into an empty result rather than an
        /// exception.
        /// </summary>
        public static string In(string txt)
        {
            try
             {
                byte[] bytes = Encoding.GetEncoding("UTF-8").GetBytes(txt);
                return Convert.ToBase64String(LZO.In(bytes));
             }
             catch (Exception ex)
             {
                 MessageBox.Show(ex.ToString());
             }
            return "";
        }

        public static string Out(string txt)
        {
            // There is no catch here, so invalid Base64 throws to the caller.
            byte[] bytes = Convert.FromBase64String(txt);
            return Encoding.GetEncoding("UTF-8").GetString(LZO.Out(bytes));
        }


        //将字符转换成字节               
        private static byte[] charToByte(char c)
        {
            byte[] b = new byte[2];
            // The char is split high byte first, so 0x1234 gives {0x12, 0x34}.
            b[0] = (byte)((c & 0xFF00) >> 8);
            b[1] = (byte)(c & 0xFF);

            return b;
        }


        private static char byteToChar(byte[] b)
        {
            return (char)(((b[0] & 0xFF) << 8) | (b[1] & 0xFF));
        }


        //编码
        public static string ByteToText(byte[] c)
        {
            List<char> txt = new List<char>();

            // The leading '1' or '0' records whether the byte count was odd, because an odd last
            // byte is padded with 0x00 into a full char; {0x12,0x34,0x56} becomes "1", 0x1234,
            // 0x5600.
            if (c.Length % 2 == 1)
                txt.Add('1');
            else
                txt.Add('0');

            for (int i = 0; i < c.Length; i += 2)
            {
                byte[] a = null;
                if (i + 1 < c.Length)
                    a = new byte[2] { c[i], c[i + 1] };
                else
                    a = new byte[2] { c[i], 0x00 };

                txt.Add(byteToChar(a));
            }

            return new string(txt.ToArray());
        }

        public static List<byte> TextToByte(string txt)
        {
            // txt[0] is the parity flag, so an empty string throws here. For the last char only
            // the high byte is kept unless the flag is '0', which turns "1", 0x1234, 0x5600 back
            // into {0x12,0x34,0x56}.
            char m = txt[0];
            List<byte> c = new List<byte>();
            for (int i = 1; i < txt.Length; i++)
            {
                var get = charToByte(txt[i]);
                if (i == txt.Length - 1)
                {
                    if (m == '0')
                        c.AddRange(get);
                    else
                        c.Add(get[0]);
                }
                else
                    c.AddRange(get);
            }
            return c;
        }

        public static string bitTOtxt(byte[] byts)
        {
            return Convert.ToBase64String(byts);
        }
        public static byte[] txtTObit(string txt)
        {
            return  Convert.FromBase64String(txt);
        }

    }
}
