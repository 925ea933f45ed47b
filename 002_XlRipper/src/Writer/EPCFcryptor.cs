/*
 * Packs one file into a WinZip AES-256 encrypted zip, using a password built from the caller's
 * number, today's date and the file's size.
 */
using System;
using System.IO;
using Ionic.Zip;
using XlRipper.Reader;
using XlRipper.Reader.Internal;

namespace XlRipper.Writer
{
    public static class EPCFcryptor
    {

        /// <summary>
        /// Encrypts given file with given password
        /// </summary>
        /// <param name="fileName">Input file</param>
        /// <param name="outputFile">Output file</param>
        /// <param name="pass">Password to encrypt with</param>
        public static void Encrypt(string fileName, string outputFile, long pass)
        {
            using (ZipFile zip = new ZipFile())
            {
                FileInfo fi = new FileInfo(fileName);
                DateTime tm = System.DateTime.Now;
                // Uses the local date, so the same file and pass give a different password on
                // another day.
                long pass2 = tm.Year * 21321L + tm.Month * 1321654L + tm.Day * 6543217L - pass + fi.Length * 2347;

                zip.Password = Utilities.GetStringCRC(pass2.ToString());
                zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                // The entry is always named "content", whatever the input file is called.
                zip.AddFile(fileName).FileName = "content";
                zip.Save(outputFile);
            }
        }
    }
}
