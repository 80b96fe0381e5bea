using UnityEngine;

/// <summary>
/// Window with a player's inventory; inventorySet.id says whose.
/// </summary>
public class cs_Inventory : MonoBehaviour
{
    [System.Serializable]
    public class InventorySet
    {
        public int id;
    }

    public InventorySet inventorySet = new InventorySet();

    public void Open()
    {
        FindObjectOfType<cs_menuui>().ui_openUI("UI_Inventory");
    }
}
