using System;
using AlriBex.Support;

namespace Sumo.Engine
{
    /// <summary>
    /// Result of the last licence check made through the core.
    /// </summary>
    class License
    {
        public DateTime End;            // where the license ends (actually the last day of the usable existence)
        public DateTime Start;
        public LicenseTypeResult Result;// basic result of the license
        public bool DTT;                // Design to target is allowed
        public LicenseResult ErrorCode; // in case the license is not valid, the error code
        public LicenseSource Source;    // where the license was taken from
        public string Details;          // text with licensing info
        public string FileName;         // filename where the original license file is
        public Event LicenseChanged = new Event( true ); //event that is emitted when the license changes in any way
        public void Clear()
        {
            Result = LicenseTypeResult.Close;
            DTT = false;
            End = DateTime.MinValue;
            ErrorCode = LicenseResult.LR_APIClosed;
            Details = "";
            FileName = "";
            Source = LicenseSource.LS_None;
        }
        /// <summary>
        /// Loads license from a given filename
        /// </summary>
        /// <param name="fileName">filename to load from</param>
        /// <param name="newLicense">if the license is new, it will be saved into settings</param>
        public void ApplyLicense( string fileName, bool newLicense )
        {
            // After Clear, an invalid licence leaves Result Close and Source LS_None. Details,
            // ErrorCode and the dates are still filled in.
            Clear();
            FileName = fileName;
            bool result = GSE.Engine.Core.CSumo_License_Is_Valid( fileName );
            // These getters take no file name, so they are read after the validity check of this
            // file.
            string endDate = GSE.Engine.Core.CSumo_License_Get_EndDate();
            string startDate = GSE.Engine.Core.CSumo_License_Get_StartDate();

            Details = GSE.Engine.Core.CSumo_License_Is_Valid_Details();
            ErrorCode = (LicenseResult)GSE.Engine.Core.CSumo_License_Get_ErrorCode();
            End = SumoConverter.FromCoreDate( endDate );
            Start = SumoConverter.FromCoreDate( startDate );

            if (result)
            {
                if (newLicense)
                {
                    GSE.Settings.SetLicensePath( fileName );
                }

                
                // Details is split on '|'. Field 1 is the type and fields from 2 on are flags. A
                // valid licence needs at least two fields, or indexing throws.
                string[] details = Details.Split( '|' );
                string type = details[ 1 ];
                switch (type)
                {
                    // An unknown type leaves Result at Close.
                    case "Demo": Result = LicenseTypeResult.Demo; break;
                    case "RunTime": Result = LicenseTypeResult.Viewer; break;
                    case "Normal": Result = LicenseTypeResult.Full; break;
                }
                for (int i = 2; i < details.Length; i++)
                {
                    if (details[ i ] == "DTT")
                    {
                        DTT = true;
                    }
                    // If several source flags are present, the last one listed wins.
                    if (details[ i ] == "Network")
                    {
                        Source = LicenseSource.LS_Network;
                    }
                    if (details[ i ] == "Hardlock")
                    {
                        Source = LicenseSource.LS_HardLock;
                    }
                    if (details[ i ] == "Softlock")
                    {
                        Source = LicenseSource.LS_SoftLock;
                    }
                }
            }
            // Raised on every apply, valid or not.
            LicenseChanged.Invoke(this, EventArgs.Empty);
        }
    }
}
