/// <summary>
/// Dialog button identifiers, all negative: Positive -1, Negative -2, Neutral -3.
/// </summary>
public enum DialogInterface
{
    Positive = -1,
    Negative = -2,
    Neutral = -3,
}
