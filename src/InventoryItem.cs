/*
 * Using an inventory item while another is held runs the held-on-this dialogue; otherwise it runs
 * this item's .inventory dialogue, or selects the item when that path does not exist.
 */
using UnityEngine;

public class InventoryItem : Item {
	InventoryController _inventoryController;

	void Awake() {
		_inventoryController = FindObjectOfType<InventoryController> ();
	}

	public override void OnUse(){
		if(_inventoryController.currentItem != null) {
            bool hasDialog = _inkController.StartDialog(name + ".item_" + _inventoryController.currentItem.name);
            if (!hasDialog)
            {
                _inkController.StartDialog("global.no");
            }
		} else {
			// Placed in the inventory, can't be walked to
			_partnerDialog.parent = this;
			bool hasDialog = _inkController.StartDialog(name + ".inventory");
			if(hasDialog) {
				return;
			}
			
			_inventoryController.currentItem = this;
		}
	}
}
