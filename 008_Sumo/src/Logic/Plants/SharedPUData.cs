/*
 * Holds data that the process units of one MultiPU share through their Shared property. The
 * constructor creates empty lists for tools, images, valid and invalid models and complex-unit
 * component names, and sets Looping to false. The collection properties have private setters, so
 * callers fill the existing instances rather than replace them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AlriBex.Support;

namespace Sumo.Logic.Plants
{
    ///<summary>
    ///<code>SharedPUData</code> packs all data together that is shared by ProcUnits from a given MultiPU.
    /// Not meant as a data store for ProcUnits.
    ///<summary>
    internal class SharedPUData
    {
        #region [Nice&Close]Properties
        public MultiProcessUnit MultiPU { get; set; }
        public List<PUTool> Tools { get; private set; }
        public List<PUImageEntry> Images { get; private set; }
        public String ProxyForFile { get; set; }
        public String ExcelFile { get; set; }
        public String MD5Check { get; set; }
        public List<String> ValidModels { get; private set; }
        public List<String> InvalidModels { get; private set; }
        public String CompName { get; set; }
        public String Category { get; set; }
        public float ConnectorRadius { get; set; }
        public bool Looping { get; set; }
        public HashSet<String> ComplexUnitsComponents { get; private set; }
        public ProcessCodeInfo ProcessCodeInfo { get; set; }
        #endregion

        ///<summary>
        ///Value initialization needed.
        ///<summary>
        public SharedPUData(ProcessCodeInfo pci)
        {
            Tools = new List<PUTool>();
            Images = new List<PUImageEntry>();
            ValidModels = new List<String>();
            InvalidModels = new List<String>();
            Looping = false;
            ComplexUnitsComponents = new HashSet<string>();
            // The caller passes this in; CreateBlackSheepUnit passes the prototype's process code
            // info.
            ProcessCodeInfo = pci;            
        }
    }
}
