using BellaRo;

/// <summary>
/// Resources paths of weapon art: the weapon prefab "Prefab/Entity/Weapon/&lt;type&gt; &lt;level&gt;",
/// beside the bullets in Prefab/Entity/Bullet, and its material
/// "Material/Weapon/&lt;type&gt; &lt;element&gt; &lt;level&gt;", beside the ship sheets in Material/Ship.
/// </summary>
public static class ResourcePathBuilder
{
	/// <summary>
	/// Bullet types 1 to 5 (Settings.BULLET_TYPE_*) are the weapon types in order; any other has
	/// no prefab and gives an empty path.
	/// </summary>
	public static string WeaponPrefabPath(byte bulletType, byte level)
	{
		if (bulletType < Settings.BULLET_TYPE_GUN || bulletType > Settings.BULLET_TYPE_CLUSTER_MISSILE)
		{
			return string.Empty;
		}
		return string.Format("Prefab/Entity/Weapon/{0} {1}", (WeaponType)(bulletType - Settings.BULLET_TYPE_GUN), level);
	}

	public static string WeaponMaterialPath(WeaponType weaponType, byte element, int level)
	{
		return string.Format("Material/Weapon/{0} {1} {2}", weaponType, element, level);
	}
}
