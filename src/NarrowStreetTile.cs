/// <summary>
/// Env Narrow Street
/// </summary>
public abstract class NarrowStreetTile : StreetTile
{

    /// <summary>
    /// Adds nothing to StreetTile. Narrow street types derive from it so they can be told apart by
    /// type.
    /// </summary>
    protected NarrowStreetTile( string path )
    : base( path )
    {
    }
}
