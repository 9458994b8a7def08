/*
 * Base class for components that draw a ship module, with four room materials shared by all
 * instances. LoadSharedMaterials must run before drawers read the static materials. Broken and
 * individual-material state changes route to UpdateRoomMaterial, which does nothing here and is
 * left for subclasses to apply visuals.
 */
using UnityEngine;
using BellaRo;

public abstract class ModuleDrawer : MonoBehaviour
{
    /// <summary>
    /// These stay null until LoadSharedMaterials fills them, and after that they are shared by
    /// every drawer.
    /// </summary>
    public static Material SharedLitRoomMaterial = null;
    public static Material SharedUnlitRoomMaterial = null;
    public static Material SharedRoomFurnitureMaterial = null;
    public static Material SharedEmptyRoomMaterial = null;

    public Module Module = null;

    protected ModuleDrawer()
    {

    }

    public bool IsBroken { get; protected set; }
    public bool IsUsingIndividualMaterial { get; protected set; }

    protected virtual void Awake()
    {

    }
    public static void LoadSharedMaterials()
    {
        if (SharedLitRoomMaterial == null)
        {
            // Instantiate clones the loaded asset, so edits to this material leave the project
            // asset untouched; each slot is loaded only while still null.
            SharedLitRoomMaterial = Instantiate(Resources.Load("Material/Ship/RoomSheet")) as Material;
        }
        if (SharedUnlitRoomMaterial == null)
        {
            SharedUnlitRoomMaterial = Instantiate(Resources.Load("Material/Ship/DarkRoomSheet")) as Material;
        }
        if (SharedRoomFurnitureMaterial == null)
        {
            SharedRoomFurnitureMaterial = Instantiate(Resources.Load("Material/Ship/FurnitureSheet")) as Material;
            SharedRoomFurnitureMaterial.name = "SharedRoomFurniture";
        }
        if (SharedEmptyRoomMaterial == null)
        {
            SharedEmptyRoomMaterial = Instantiate(Resources.Load("Material/Ship/EmptyRoomSheet")) as Material;
        }
    }

    /// <summary>
    /// The visual is refreshed only on a real state change or when forced. For example, calling
    /// this on a drawer that is already normal, without forcing, does nothing.
    /// </summary>
    public void ChangeToNormal(bool forceUpdateVisual = false)
    {
        if (IsBroken)
        {
            IsBroken = false;
            forceUpdateVisual = true;
        }
        if (forceUpdateVisual)
        {
            UpdateRoomMaterial();
        }
    }

    public void ChangeToDamaged(bool forceUpdateVisual = false)
    {
        if (!IsBroken)
        {
            IsBroken = true;
            forceUpdateVisual = true;
        }
        if (forceUpdateVisual)
        {
            UpdateRoomMaterial();
        }
    }

    /// <summary>
    /// Unlike the broken-state setters, both material switches always refresh, even when the flag
    /// already had that value.
    /// </summary>
    public void SwitchToIndividualMaterial()
    {
        IsUsingIndividualMaterial = true;
        UpdateRoomMaterial();
    }

    public void SwitchToSharedMaterial()
    {
        IsUsingIndividualMaterial = false;
        UpdateRoomMaterial();
    }

    protected virtual void UpdateRoomMaterial()
    {

    }

    public virtual void SetAlpha(float alpha)
    {

    }
}
