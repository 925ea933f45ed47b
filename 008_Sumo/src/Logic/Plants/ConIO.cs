namespace Sumo.Logic.Plants
{
    /// <summary>
    /// Legt fest, ob ein Port IN- oder OUT- Port ist
    /// </summary>
    enum ConIO
    {
        Inp,
        Outp
    };
}
