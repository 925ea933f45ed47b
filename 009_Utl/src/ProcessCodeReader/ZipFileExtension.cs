using Ionic.Zip;
using Utl;

namespace ProcessCodeReader
{
    /// <summary>
    /// Stand-in for the key of encrypted process code (.epc), which the project does not hold:
    /// an encrypted package is reported as unreadable.
    /// </summary>
    internal static class ZipFileExtension
    {
        internal static void Enc(this ZipFile zip)
        {
            throw new GUIFriendlyException("Cannot read encrypted process code.", "@ERROR_CALLEMEX_ENCRYPTION", ExceptionSource.ProcessCode) { Data = { [ExDataKey.File] = zip.Name } };
        }
    }
}
