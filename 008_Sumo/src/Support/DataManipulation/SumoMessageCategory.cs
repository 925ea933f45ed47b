/*
 * Message categories with fixed numeric values from zero to five.
 */
namespace Sumo.Support.DataManipulation
{
    enum SumoMessageCategory

    {
        Initialization = 0,
        ProjectIssues = 1,
        ModelBuilding = 2,
        CoreMessages = 3,
        Other = 4,
        QuickHelp = 5,
    }
}
