/*
 * Fills a list of random module items and serves it to a horizontal and a vertical table view
 * controller through delegates they call for the item count, the item at each cell and selection
 * changes. Both controllers share the one list, so a reload regenerates it once and then refreshes
 * the active controller. Setting ToggleReload triggers one regeneration on the next frame.
 */
using System.Collections.Generic;
using UnityEngine;
using BellaRo;

public class TestJALRATOTableView : MonoBehaviour {

    public bool ToggleReload = false;

    public JALRATOTestTableViewController HorizontalItemScrollviewController;
    public JALRATOTestTableViewController VeticalItemScrollviewController;

    public int TotalItems = 10;

    private List<Item> mItems;

    void Awake() {
        HorizontalItemScrollviewController.TableViewGetItemDataAt =
            new JALRATOTableViewController.JALRATOTableViewGetItemDataAtDelegate(GetItemAt);
        HorizontalItemScrollviewController.TableViewGetNumberOfItems =
            new JALRATOTableViewController.JALRATOTableViewGetNumberOfItemsDelegate(GetNumberOfItems);
        HorizontalItemScrollviewController.TableViewSelectionDidChanged =
            new JALRATOTableViewController.JALRATOTableViewSelectionDidChangedDelegate(TableViewSelectionDidChanged);

        VeticalItemScrollviewController.TableViewGetItemDataAt =
            new JALRATOTableViewController.JALRATOTableViewGetItemDataAtDelegate(GetItemAt);
        VeticalItemScrollviewController.TableViewGetNumberOfItems =
            new JALRATOTableViewController.JALRATOTableViewGetNumberOfItemsDelegate(GetNumberOfItems);
        VeticalItemScrollviewController.TableViewSelectionDidChanged =
            new JALRATOTableViewController.JALRATOTableViewSelectionDidChangedDelegate(TableViewSelectionDidChanged);

        // Sized to TotalItems. The delegates assigned above read this list, so it must be filled
        // before a controller asks for cells.
        mItems = new List<Item>(TotalItems);
        for (int i = 0; i < TotalItems; i++) {
            mItems.Add(ModuleItem.GetRandomModuleItem());
        }
    }

    // Update is called once per frame
    void Update () {
        if (ToggleReload) {
            mItems.Clear();
            for (int i = 0; i < TotalItems; i++) {
                mItems.Add(ModuleItem.GetRandomModuleItem());
            }

            // Only one controller is reloaded. If both are active, only the horizontal one
            // refreshes.
            if (HorizontalItemScrollviewController.gameObject.activeSelf) {
                HorizontalItemScrollviewController.ReloadAllCellControllers();
            }
            else if (VeticalItemScrollviewController.gameObject.activeSelf) {
                VeticalItemScrollviewController.ReloadAllCellControllers();
            }

            // Cleared so the regeneration runs once per toggle.
            ToggleReload = false;
        }
    }

    void TableViewSelectionDidChanged(JALRATOTableViewController sender) {
        Debug.Log("Selection changed");
    }

    int GetNumberOfItems(JALRATOTableViewController sender) {
        return mItems.Count;
    }

    Item GetItemAt(JALRATOTableViewController sender, int row, int col) {
        int index = -1;

        if (sender.Orientation == JALRATOTableViewOrientation.Horizontal) {
            // Horizontal layout derives its column count from the item count and the fixed row
            // count. For example, 10 items with 3 rows gives ceil(3.33) = 4 columns, so row 2, col
            // 1 maps to index 9.
            int numCols = Mathf.CeilToInt((float) mItems.Count/(float) sender.Rows);

            if (col >= 0 && col < numCols) {
                index = row*numCols + col;
            }
        }
        else if (sender.Orientation == JALRATOTableViewOrientation.Vertical) {
            // Vertical layout uses the controller's fixed column count. With 3 columns, row 1, col
            // 2 maps to index 5.
            int numCols = sender.Columns;

            if (row >= 0) {
                index = row*numCols + col;
            }
        }

        // A rejected row or column, or any index outside 0 to TotalItems minus one, returns null.
        if (index >= 0 && index < TotalItems) {
            return mItems[index];
        }

        return null;
    }
}
