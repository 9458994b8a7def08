/*
 * Gives an empty module's background and frame renderers either the materials shared across
 * modules or private copies of them, and sets their alpha. UpdateRoomMaterial picks the set by
 * IsUsingIndividualMaterial. It clones each shared material the first time a private copy is
 * needed and reuses that copy afterwards. Alpha written to a shared material changes every
 * renderer using it, while a private copy affects only this module.
 */
using UnityEngine;
using BellaRo;

public class EmptyModuleDrawer : ModuleDrawer {
  private Material mIndividualEmptyRoomMaterial;
  private Material mIndividualRoomFurnitureMaterial;
  private Material mSharedEmptyRoomMaterial;
  private Material mSharedRoomFurnitureMaterial;

  private Material mEmptyRoomBackgroundMaterial;
  private Material mEmptyRoomFrameMaterial;

  public GameObject RoomBackground;
  public GameObject RoomFrame;

  protected override void Awake() {
    base.Awake();
  }

  void Start() {
    // Cached here and refilled in UpdateRoomMaterial if still null, so either order of calls finds
    // the shared materials.
    mSharedEmptyRoomMaterial = ModuleDrawer.SharedEmptyRoomMaterial;
    mSharedRoomFurnitureMaterial = ModuleDrawer.SharedRoomFurnitureMaterial;

    SwitchToSharedMaterial();
  }

  public override void SetAlpha(float alpha) {
    // These fields are set only in UpdateRoomMaterial, which must have run before this is called.
    Color color = mEmptyRoomBackgroundMaterial.color;
    color.a = alpha;
    mEmptyRoomBackgroundMaterial.color = color;

    color = mEmptyRoomFrameMaterial.color;
    color.a = alpha;
    mEmptyRoomFrameMaterial.color = color;
  }

  protected override void UpdateRoomMaterial() {
    base.UpdateRoomMaterial();

    if (mSharedEmptyRoomMaterial == null) {
      mSharedEmptyRoomMaterial = ModuleDrawer.SharedEmptyRoomMaterial;
    }
    if (mSharedRoomFurnitureMaterial == null) {
      mSharedRoomFurnitureMaterial = ModuleDrawer.SharedRoomFurnitureMaterial;
    }

    if (IsUsingIndividualMaterial) {
      if (mIndividualEmptyRoomMaterial == null) {
        mIndividualEmptyRoomMaterial = Object.Instantiate(mSharedEmptyRoomMaterial) as Material;
        mIndividualEmptyRoomMaterial.name = "indv_empty_room";
      }
      mEmptyRoomBackgroundMaterial = mIndividualEmptyRoomMaterial;

      if (mIndividualRoomFurnitureMaterial == null) {
        mIndividualRoomFurnitureMaterial = Object.Instantiate(mSharedRoomFurnitureMaterial) as Material;
        mIndividualRoomFurnitureMaterial.name = "indv_empty_room_furniture";
      }
      mEmptyRoomFrameMaterial = mIndividualRoomFurnitureMaterial;
    }
    else {
      mEmptyRoomBackgroundMaterial = mSharedEmptyRoomMaterial;
      mEmptyRoomFrameMaterial = mSharedRoomFurnitureMaterial;
    }

    RoomBackground.GetComponent<Renderer>().material = mEmptyRoomBackgroundMaterial;
    RoomFrame.GetComponent<Renderer>().material = mEmptyRoomFrameMaterial;
  }
}
