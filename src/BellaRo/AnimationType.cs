namespace BellaRo
{
	/// <summary>
	/// Clip indices of a crew's FrameAnimator, in the order of the crew sprite prefabs.
	/// </summary>
	public enum AnimationType
	{
		Idle,
		Move,
		Work,
		LadderClimb,
		Down
	}
}
