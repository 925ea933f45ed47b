/*
 * Computes an MD5 digest of a file's bytes or of a string's UTF-8 bytes. The result is uppercase
 * hex byte pairs joined by hyphens, such as "0A-1B-…".
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace XlRipper.Reader.Internal
{
    static class Utilities
    {
        public static string GetFileCRC(string fileName)
        {
            // FileShare.ReadWrite lets the file be hashed while another process has it open for
            // writing.
            using (var fs = System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var md5 = MD5.Create())
                {
                    return System.BitConverter.ToString(md5.ComputeHash(fs));
                }
            }
        }

        public static string GetStringCRC(string str)
        {
            using (var md5 = MD5.Create())
            {
                using (var ms=new MemoryStream(Encoding.UTF8.GetBytes(str)))
                {
                    return System.BitConverter.ToString(md5.ComputeHash(ms));
                }
            }
        }
    }
}
