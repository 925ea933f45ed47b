/*
 * Message severities; Info has value zero and is the default.
 */
namespace Sumo.Logic.Projects
{
    enum BasicErrorTypes { Info, Fix, Warning, Error, Main }
}
