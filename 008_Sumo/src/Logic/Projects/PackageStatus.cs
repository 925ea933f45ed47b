/*
 * Packaging outcomes; Packing has value zero and is the default.
 */
namespace Sumo.Logic.Projects
{
    enum PackageStatus{ Packing, Succeeded, Failed}
}
