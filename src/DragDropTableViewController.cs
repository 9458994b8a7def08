/*
 * Lays out drag-and-drop items in a grid inside a clipped panel, and sizes its drag and drop
 * colliders to the panel and drop widget every frame. SetItems appends items, parents them under
 * body and places them. GetSocketPosition repeats the same formulas so callers can find a slot by
 * index. Items get this table as their table, so their drop and fly-back logic can reach body and
 * the fill and empty callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DragDropTableViewController : MonoBehaviour
{
	public delegate IEnumerator ItemDataChangeDelegate(DragDropItemController item);
	public UIScrollView scrollView;
	public UIPanel dragPanel;
	public UIWidget dropWidget;
	public Transform body;
	public BoxCollider dragArea;
	public BoxCollider dropArea;
	public int row = 1;
	public int col = 1;
	public float spacing = 6f;
	public ItemDataChangeDelegate OnFillItem;
	public ItemDataChangeDelegate OnEmptyItem;
	/// <summary>
	/// Every item ever passed to SetItems; the lock and unlock methods iterate this list.
	/// </summary>
	private List<DragDropItemController> items;
	/// <summary>
	/// Columns per row, computed in SetItems and reused by GetSocketPosition.
	/// </summary>
	int itemPerRow;
	Vector2 itemSize;
	
	void Awake()
	{
		items = new List<DragDropItemController>();
		// The drop collider starts disabled.
		dropArea.enabled = false;
	}
	
	/// <summary>
	/// An empty list returns early and leaves the layout state untouched. The item size is taken
	/// from the first item for all items. Horizontal scrolling spreads len items over row rows, so
	/// 7 items in 2 rows gives ceil(3.5) = 4 per row; otherwise col is used.
	/// </summary>
	public void SetItems(List<DragDropItemController> items)
	{
		int len = items.Count;
		if (len == 0)
		{
			return;
		}

		this.items.AddRange (items);
		itemSize = items[0].size;
		
		if (scrollView.movement == UIScrollView.Movement.Horizontal)
		{
			itemPerRow = (int)Mathf.Ceil((float)len/row);
		}
		else
		{
			itemPerRow = col;
		}
		for (int i = 0; i < len; i++)
		{
			DragDropItemController item = items[i];
			item.body.parent = body;
			item.body.localScale = Vector3.one;
			
			// With one row, slot i is at x = spacing + (i % perRow) * (w + spacing), counting down
			// from the panel top. With spacing 6, a 100x80 item, 3 per row and i = 4, that gives x
			// = 112 and y = height - 92.
			if (row == 1)
			{
				item.body.localPosition = new Vector3(spacing + i % itemPerRow * (itemSize.x + spacing),
				dragPanel.height - spacing - i / itemPerRow * (itemSize.y + spacing) , 0);
			}
			else
			{
				
				// With more rows, items are placed in pairs: i / 2 picks the column and pair row,
				// and odd indices sit one row below even ones. For i = 5 and 3 per row, the slot
				// is column 2 (x = 218), one row down.
				if (i % 2 > 0)
				{
					item.body.localPosition = new Vector3(spacing + i/2 % itemPerRow * (itemSize.x + spacing),
					                                      dragPanel.height - spacing - i / 2 / itemPerRow * 2 * (itemSize.y + spacing) - (itemSize.y + spacing) , 0);
				}
				else
				{
					item.body.localPosition = new Vector3(spacing + i/2 % itemPerRow * (itemSize.x + spacing),
					                                      dragPanel.height - spacing - i / 2 / itemPerRow * 2 * (itemSize.y + spacing), 0);
				}
			}
			
			item.drag.scrollView = scrollView;
			item.table = this;
		}
	}
	
	/// <summary>
	/// Must follow a non-empty SetItems call; before that, itemPerRow is zero and the modulo
	/// throws.
	/// </summary>
	public Vector3 GetSocketPosition(int index)
	{
		if (row == 1)
		{
			return new Vector3(spacing + index % itemPerRow * (itemSize.x + spacing),
			                   dragPanel.height - spacing - index / itemPerRow * (itemSize.y + spacing) , 0);
		}
		else
		{
			if (index % 2 > 0)
			{
				return new Vector3(spacing + index / 2 % itemPerRow * (itemSize.x + spacing),
				                   dragPanel.height - spacing - index / 2 / itemPerRow * 2 * (itemSize.y + spacing) - (itemSize.y + spacing) , 0);
			}
			else
			{
				return new Vector3(spacing + index / 2 % itemPerRow * (itemSize.x + spacing),
				                   dragPanel.height - spacing - index / 2 / itemPerRow * 2 * (itemSize.y + spacing) , 0);
			}
		}
	}
	
	void Update()
	{
		dragArea.size = new Vector3(dragPanel.width, dragPanel.height, 1);
		dropArea.size = new Vector3(dropWidget.width, dropWidget.height ,1);
		// Puts the body origin at the left and bottom edge of the panel's clip area, using the
		// clip region's y offset but not its x offset, so slot y values measured from height start
		// at the top.
		body.localPosition = new Vector3(-dragPanel.width/2, dragPanel.baseClipRegion.y - dragPanel.height/2, 0);
	}
	
	/// <summary>
	/// Locks every item this table has received, so it ignores presses and drags until unlocked.
	/// </summary>
	public void LockAllDragItem()
	{
		for (int i = 0; i < items.Count; ++i) {
			items [i].Lock ();
		}
	}

	public void UnlockAllDragItem()
	{
		for (int i = 0; i < items.Count; ++i)
		{
			items [i].Unlock ();
		}
	}
}
