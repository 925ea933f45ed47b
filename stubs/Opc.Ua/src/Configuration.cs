// Replacement for the OPC UA client library's Opc.Ua.Configuration members that 004_SumoOpc uses:
// loading the application configuration file (the XML that 008 ships as its Sumo_Config resource).
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Opc.Ua.Configuration
{
    public abstract class IApplicationMessageDlg
    {
        public abstract void Message(string text, bool ask);
        public abstract Task<bool> ShowAsync();
    }

    public static class ApplicationInstance
    {
        public static IApplicationMessageDlg MessageDlg { get; set; }

        /// <summary>
        /// Reads the configuration file; unless silent, a failure is also shown through <see cref="MessageDlg"/>.
        /// </summary>
        public static async Task<ApplicationConfiguration> LoadAppConfig(bool silent, string filePath, ApplicationType applicationType,
            Type configurationType, bool applyTraceSettings, ICertificatePasswordProvider certificatePasswordProvider)
        {
            try
            {
                var root = XDocument.Load(filePath).Root;
                if (root.Name.LocalName != "ApplicationConfiguration")
                {
                    throw new FormatException(filePath + " holds no ApplicationConfiguration.");
                }
                return new ApplicationConfiguration { ApplicationName = (string)root.Element("ApplicationName") };
            }
            catch (Exception e) when (!silent && MessageDlg != null)
            {
                MessageDlg.Message("Cannot load the application configuration: " + e.Message, false);
                await MessageDlg.ShowAsync().ConfigureAwait(false);
                throw;
            }
        }
    }
}
