/*
 * One edge of the graph: an equation assigning Dependent from DependsOn.
 */
namespace SumoXMLDebugger
{
    class SumoDependency
    {
        public SumoVariable DependsOn;
        public SumoEquation Equation;
        public SumoVariable Dependent;
    }
}
