/// <summary>
/// Row and column pair locating one cell; a default value is row 0, column 0.
/// </summary>
public struct JALRATOTableViewCell
{
    public int Row;
    public int Column;
}
