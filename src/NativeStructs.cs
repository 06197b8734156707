/// <summary>
/// Plain integer point, and a rectangle given by its left, top, right and bottom edges.
/// </summary>
internal struct IntPoint
{
    public int X;
    public int Y;
}

internal struct IntRect
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
}
