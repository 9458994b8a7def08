/*
 * Drop target for dragged items, with the sprites used to highlight it and an optional check that
 * decides whether a drop is allowed.
 */
using UnityEngine;

public class DragDropItemContainer : UIDragDropContainer
{
	public delegate bool DroppingCheckDelegate();
	public UISprite panelSprite;
	public string normalSpriteName;
	public string hilightSpriteName;
	public DroppingCheckDelegate DropChecker;

	public bool CanDrop()
	{
		// Without a DropChecker assigned, the container refuses every drop.
		return null == DropChecker ? false : DropChecker();
	}
}
