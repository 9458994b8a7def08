namespace BellaRo
{
	/// <summary>
	/// Crew skills (Settings.CREW_SKILL_TYPE_*), under the names of both crew card controllers.
	/// </summary>
	public enum CrewSkillType : byte
	{
		Piloting = Settings.CREW_SKILL_TYPE_PILOT,
		Engineering = Settings.CREW_SKILL_TYPE_ENGINEERING,
		Weapons = Settings.CREW_SKILL_TYPE_WEAPON,
		Science = Settings.CREW_SKILL_TYPE_SCIENCE,

		PILOT = Piloting,
		ENGINEERING = Engineering,
		SHOOTING = Weapons,
		SCIENCE = Science
	}
}
