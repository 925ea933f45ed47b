using System.Collections.Generic;

namespace SumoXMLDebugger
{
    /// <summary>
    /// One declared, alias or MISSING variable with its position counters and dependency links.
    /// </summary>
    class SumoVariable
    {

        public string Name;
        public string FullName;
        /// <summary>
        /// Each alias appends "name " with a trailing space.
        /// </summary>
        public string Aliases = ""; // List of FullNames separated by space
        public string DataType;
        public string DefaultValue;
        public string Role;
        public int Tag;
        public SumoVariable AliasedTo;

        //Variables order
        public int XmlPos; //Order in xml
        public int TypePos; //Order in Engine variable list by datatype
        public int RolePos; //Order in Engine variable list by role
        public SumoNamespace Parent;
        public override string ToString()
        {
            return FullName;
        }
        public List<SumoEquation> OnLeftSide = new List<SumoEquation>();
        public List<SumoEquation> OnRightSide = new List<SumoEquation>();
        /// <summary>
        /// Dependencies in which this variable is the left side.
        /// </summary>
        public List<SumoDependency> Dependent = new List<SumoDependency>();
        /// <summary>
        /// Dependencies in which this variable is read.
        /// </summary>
        public List<SumoDependency> DependsOnMe = new List<SumoDependency>();

        public string SVDependsOn = "";
        public bool Unused = true; //Parameters should be used at least once on the right side
    }
}
