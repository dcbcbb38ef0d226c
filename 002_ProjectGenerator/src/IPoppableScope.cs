namespace ProjectGenerator
{
    /// <summary>
    /// Marker interface. A makefile scope whose marker implements it is closed by a plain "}".
    /// </summary>
    public interface IPoppableScope
    {
    }
}
