/*
 * Assigns a module room's background and frame materials: a lit background for a working module
 * and an unlit one for a broken module, from either shared materials or private copies.
 * UpdateRoomMaterial refills any missing shared reference from ModuleDrawer. It clones each needed
 * shared material once into a named private copy, keeps that copy for later calls, then assigns
 * both renderers. SetAlpha changes whichever materials were last assigned, and subclasses read the
 * protected fields to dress extra parts the same way.
 */
using UnityEngine;
using BellaRo;

public class GenericModuleDrawer : ModuleDrawer {
  protected Material mIndividualLitRoomMaterial;
  protected Material mIndividualUnlitRoomMaterial;
  protected Material mIndividualRoomFurnitureMaterial;

  protected Material mSharedLitRoomMaterial;
  protected Material mSharedUnlitRoomMaterial;
  protected Material mSharedRoomFurnitureMaterial;
  
  private Material mRoomBackgroundMaterial;
  private Material mRoomFrameMaterial;

  public GameObject RoomBackground;
  public GameObject RoomFrame;

  protected override void Awake() {
    base.Awake();
  }

  /// <summary>
  /// Shared references are cached here and again in UpdateRoomMaterial when still null, so the
  /// material update does not depend on Start having run first.
  /// </summary>
  protected virtual void Start() {
    mSharedLitRoomMaterial = ModuleDrawer.SharedLitRoomMaterial;
    mSharedUnlitRoomMaterial = ModuleDrawer.SharedUnlitRoomMaterial;
    mSharedRoomFurnitureMaterial = ModuleDrawer.SharedRoomFurnitureMaterial;

    SwitchToSharedMaterial();
  }

  public override void SetAlpha(float alpha) {
    Color color = Color.black;
    // A missing material, e.g. before UpdateRoomMaterial has run, only logs a warning naming the
    // module, and the other material is still updated.
    if (mRoomBackgroundMaterial != null) {
      color = mRoomBackgroundMaterial.color;
      color.a = alpha;
      mRoomBackgroundMaterial.color = color;
    }
    else {
      Debug.LogWarning("Background material is null !!: " + Module.name);
    }
    if (mRoomFrameMaterial != null) {
      color = mRoomFrameMaterial.color;
      color.a = alpha;
      mRoomFrameMaterial.color = color;
    }
    else {
      Debug.LogWarning("Room frame material is null !!: " + Module.name);
    }
  }

  protected override void UpdateRoomMaterial() {
    base.UpdateRoomMaterial();

    if (mSharedLitRoomMaterial == null) {
      mSharedLitRoomMaterial = ModuleDrawer.SharedLitRoomMaterial;
    }
    if (mSharedUnlitRoomMaterial == null) {
      mSharedUnlitRoomMaterial = ModuleDrawer.SharedUnlitRoomMaterial;
    }
    if (mSharedRoomFurnitureMaterial == null) {
      mSharedRoomFurnitureMaterial = ModuleDrawer.SharedRoomFurnitureMaterial;
    }

    if (IsUsingIndividualMaterial) {
      if (!IsBroken) {
        if (mIndividualLitRoomMaterial == null) {
          mIndividualLitRoomMaterial = Object.Instantiate(mSharedLitRoomMaterial) as Material;
          mIndividualLitRoomMaterial.name = "indv_lit_room";
        }
        mRoomBackgroundMaterial = mIndividualLitRoomMaterial;
      }
      else {
        // The lit copy, once made, is kept, so switching back and forth with IsBroken creates at
        // most one copy of each.
        if (mIndividualUnlitRoomMaterial == null) {
          mIndividualUnlitRoomMaterial = Object.Instantiate(mSharedUnlitRoomMaterial) as Material;
          mIndividualUnlitRoomMaterial.name = "indv_unlit_room";
        }
        mRoomBackgroundMaterial = mIndividualUnlitRoomMaterial;
      }

      if (mIndividualRoomFurnitureMaterial == null) {
        mIndividualRoomFurnitureMaterial = Object.Instantiate(mSharedRoomFurnitureMaterial) as Material;
        mIndividualRoomFurnitureMaterial.name = "indv_room_furniture";
      }
      mRoomFrameMaterial = mIndividualRoomFurnitureMaterial;
    }
    else {
      if (!IsBroken) {
        mRoomBackgroundMaterial = mSharedLitRoomMaterial;
      }
      else {
        mRoomBackgroundMaterial = mSharedUnlitRoomMaterial;
      }
      mRoomFrameMaterial = mSharedRoomFurnitureMaterial;
    }

    RoomBackground.GetComponent<Renderer>().material = mRoomBackgroundMaterial;
    RoomFrame.GetComponent<Renderer>().material = mRoomFrameMaterial;
  }
}
