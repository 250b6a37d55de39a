using System;

namespace NetcdfCs
{
    public class Util
    {
        public static string ByteToString(byte[] buf)
        {
            // Text ends at the first zero byte; bytes after it are ignored. An all-zero buffer
            // gives an empty string.
            int strlen = Array.IndexOf(buf, (byte)'\0');
            if (strlen == -1)
            {
                strlen = buf.Length; // null-termination not necessary
            }
            return System.Text.Encoding.UTF8.GetString(buf, 0, strlen);
        }

        // naive product of all values in `count` array.
        // used to determine array "size" having dimensions and points per dimension as `count`
        public static int TotalCount(int[] count)
        {
            // Starts at 1, so an empty `count` yields 1, a scalar. Overflow wraps silently, e.g.
            // {65536, 65536} gives 0.
            int n = 1;
            for (int i = 0; i < count.Length; i++)
            {
                n *= count[i];
            }
            return n;
        }

        // convert C# int[] to C# nint[]
        // useful for seamless transition between C and C#
        public static nint[] SizeTArray(int[] array)
        {
            nint[] sizes = new nint[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                // Widening int to nint keeps negative values negative.
                sizes[i] = array[i];
            }
            return sizes;
        }
    }
}
