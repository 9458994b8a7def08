/*
 * Drives the visuals of one module slot: PlayEquipAnimation shows both equip tweens and replays
 * them from the start, PlayHideAnimation hides them and sets the plain slot sprite, and
 * AfterAnimationEnd switches to the highlighted sprite name.
 */
using UnityEngine;

public class ModuleItemEntry : MonoBehaviour
{
    public Transform body;
    public UISprite moduleSprite;
    public UISprite slotSprite;

    public BellaRo.ModuleItem item;
    public ParticleSystem particle;

    public TweenScale EquipBorder;
    public TweenRotation EquipCheck;

    public void PlayEquipAnimation()
    {
        EquipBorder.gameObject.SetActive(true);
        EquipBorder.ResetToBeginning();
        EquipBorder.PlayForward();

        EquipCheck.gameObject.SetActive(true);
        EquipCheck.ResetToBeginning();
        EquipCheck.PlayForward();
    }

    public void PlayHideAnimation()
    {
        slotSprite.spriteName = "module_item";

        EquipBorder.gameObject.SetActive(false);
        EquipCheck.gameObject.SetActive(false);
    }

    public void AfterAnimationEnd()
    {
        slotSprite.spriteName = "module_item_hl";
    }
}
