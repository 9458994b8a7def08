/// <summary>
/// Horizontal facing stored as a sign: Left is -1, Right is 1.
/// </summary>
public enum Facing
{
    Left = -1,
    Right = 1,
}
