/*
 * Compilation outcomes; Succeed has value zero and is the default.
 */
namespace Sumo.Translation.Interfaces
{
    enum CompilationResult
    {
        Succeed, Failed, Aborted
    }
}
