/// <summary>
/// Pose states with explicit values 0 to 4, so reordering members keeps their numbers.
/// </summary>
public enum Pose
{
    Idle = 0,
    Walk = 1,
    Man = 2,
    Die = 3,
    Climb = 4,
}
