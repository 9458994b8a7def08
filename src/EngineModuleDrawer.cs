/*
 * Extends the generic room drawer with a thruster that wears the same furniture material as the
 * room frame, private or shared, and follows the room's alpha.
 */
using UnityEngine;

using BellaRo;

public class EngineModuleDrawer : GenericModuleDrawer {
  public GameObject Thurster;
  private Material mCacheWeaponMaterial;

  protected override void Awake() {
    base.Awake();
    mCacheWeaponMaterial = Thurster.GetComponent<Renderer>().material;
  }

  protected override void UpdateRoomMaterial() {
    base.UpdateRoomMaterial();
    if (IsUsingIndividualMaterial) {
      mCacheWeaponMaterial = mIndividualRoomFurnitureMaterial;
    }
    else {
      mCacheWeaponMaterial = mSharedRoomFurnitureMaterial;
    }
    Thurster.GetComponent<Renderer>().material = mCacheWeaponMaterial;
  }

  public override void SetAlpha(float alpha) {
    base.SetAlpha(alpha);

    // After UpdateRoomMaterial this is the frame's material, so the same alpha is simply set
    // twice.
    Color color = mCacheWeaponMaterial.color;
    color.a = alpha;
    mCacheWeaponMaterial.color = color;
  }
}
