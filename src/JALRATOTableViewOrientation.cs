/// <summary>
/// Layout direction choice: Horizontal is 0 and Vertical is 1 by default.
/// </summary>
public enum JALRATOTableViewOrientation
{
    Horizontal,
    Vertical,
}
