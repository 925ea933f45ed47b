/*
 * Three load stages in rising order: NotLoaded (0), Loaded, Initialized.
 */
namespace Sumo.Engine
{
    internal enum ModelLoadedStatus
    {
        NotLoaded,
        Loaded,
        Initialized

    }
}
