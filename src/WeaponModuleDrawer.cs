/*
 * Extends the generic module drawer to recolour an attached weapon. SetWeapon loads a material
 * chosen by weapon type, element and level, clones it, collects the weapon's renderers and applies
 * the clone to each renderer that has no particle system. SetAlpha fades the same clone, and
 * UnsetWeapon drops the weapon so UpdateRoomMaterial stops touching its renderers.
 */
using UnityEngine;

public class WeaponModuleDrawer : GenericModuleDrawer
{
	private WeaponController mWeapon;

    public WeaponController WeaponController
    {
        get
        {
            return this.mWeapon;
        }
    }

    private Renderer[] mRenderers;

    private Material mWeaponMaterial;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void UpdateRoomMaterial()
    {
        base.UpdateRoomMaterial();

        if (this.mWeapon == null)
        {
            return;
        }

        for (int i = 0; i < mRenderers.Length; ++i)
        {
            // Particle renderers keep their own materials.
            if (!mRenderers[i].GetComponent<ParticleSystem>())
            {
                mRenderers[i].sharedMaterial = this.mWeaponMaterial;
            }
        }
    }

    public override void SetAlpha(float alpha)
    {
        base.SetAlpha(alpha);

        if (this.mWeaponMaterial != null)
        {
            Color color = mWeaponMaterial.color;
            color.a = alpha;
            mWeaponMaterial.color = color;
        }
    }

    public void SetWeapon(WeaponController weapon, byte weaponElement)
	{
        // A level of 0 is clamped to 1, so that weapon loads the level 1 material path.
        int level = Mathf.Clamp((int)weapon.WeaponModule.WeaponLevel, 1, int.MaxValue);
        string weaponMatPath = ResourcePathBuilder.WeaponMaterialPath(weapon.weaponType, weaponElement, level);
        Object resource = Resources.Load(weaponMatPath);

        // When the load fails, the previous weapon, renderers and material stay as they were.
        if (resource == null)
        {
            Debug.LogWarning("Load resource failed: " + weaponMatPath);
        }
        else
        {
            this.mWeaponMaterial = Object.Instantiate(resource) as Material;
            
            this.mWeapon = weapon;

            this.mRenderers = weapon.gameObject.GetComponentsInChildren<Renderer>();
            this.UpdateRoomMaterial();
        }
    }

	public void UnsetWeapon()
	{
		this.mWeapon = null;
        this.mRenderers = null;
	}
}
