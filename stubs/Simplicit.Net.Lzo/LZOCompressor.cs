/*
 * Stand-in for the outside library Simplicit.Net.Lzo, which no registry serves: only the members
 * GardeLio calls. The work is handed to Debian's liblzo2 (package liblzo2-2). Its data form is
 * LZO1X-1 compressed bytes followed by the original length as four bytes, little-endian.
 */
using System;
using System.Runtime.InteropServices;

namespace Simplicit.Net.Lzo
{
    public class LZOCompressor
    {
        [DllImport("liblzo2.so.2")]
        private static extern int lzo1x_1_compress(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, byte[] wrkmem);

        [DllImport("liblzo2.so.2")]
        private static extern int lzo1x_decompress_safe(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, IntPtr wrkmem);

        public byte[] Compress(byte[] src)
        {
            byte[] dst = new byte[src.Length + src.Length / 16 + 64 + 3 + 4];
            UIntPtr len = (UIntPtr)(dst.Length - 4);
            int r = lzo1x_1_compress(src, (UIntPtr)src.Length, dst, ref len, new byte[16384 * IntPtr.Size]);
            if (r != 0)
                throw new Exception("LZO compression failed: " + r);
            int n = (int)len;
            Array.Copy(BitConverter.GetBytes(src.Length), 0, dst, n, 4);
            Array.Resize(ref dst, n + 4);
            return dst;
        }

        public byte[] Decompress(byte[] src)
        {
            if (src.Length < 4)
                throw new Exception("LZO data too short");
            int size = BitConverter.ToInt32(src, src.Length - 4);
            byte[] dst = new byte[size];
            UIntPtr len = (UIntPtr)size;
            int r = lzo1x_decompress_safe(src, (UIntPtr)(src.Length - 4), dst, ref len, IntPtr.Zero);
            if (r != 0 || (int)len != size)
                throw new Exception("LZO decompression failed: " + r);
            return dst;
        }
    }
}
