/// <summary>
/// Alignment choices Left, Right and Center, numbered 0, 1 and 2 by default.
/// </summary>
public enum JALRATOTableViewAlignment
{
    Left,
    Right,
    Center,
}
