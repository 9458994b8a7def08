/// <summary>
/// Holds no fields or behaviour; only a parameterless constructor is defined.
/// </summary>
public class Bounty
{
	public Bounty()
	{
	}
}
