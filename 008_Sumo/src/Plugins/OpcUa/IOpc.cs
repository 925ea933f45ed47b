/*
 * OPC UA contract. It connects to a server URL with a start time and disconnects. It checks
 * mandatory tags and loads or saves mappings, returning IError results. Its Find methods turn
 * display values or a DataType into integers.
 */
using System;
using SumoOpc;

namespace Sumo.Plugins.OpcUa
{
    interface IOpc
    {
        IError Connect(string serverUrl, DateTime startTime);
        void Disconnect();
        void ClearDialog();
        IError CheckMandatoryTags();
        IError LoadMappings();
        IError SaveMappings();
        int FindIOType(string displayValue);
        int FindSumoType(string displayValue);
        int FindOpcType(DataType dataType);
        string ProjectDirectory { get; }
        string OldFileName { get; set; }
        BrowseInfo BrowseInfo { get; }
    }
}
