/// <summary>
/// Selection modes: None, Single or MultiSelect, numbered 0 to 2 by default.
/// </summary>
public enum JALRATOTableViewSelectionMode
{
    None,
    Single,
    MultiSelect,
}
