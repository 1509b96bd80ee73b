/*
 * Shows an item as a UI sprite and an instantiated mesh. The server sets a synced Item through
 * SetItem, and the change hook rebuilds the visuals from that item's ItemData.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class ItemDisplay : NetworkBehaviour
{
    [SerializeField] private Image itemImage;
    [SerializeField] private Item.ItemID initID;
    [SerializeField] private bool useInitValue;
    [SerializeField] private bool isPlayerTPDisplay;

    [SyncVar(hook = nameof(OnItemChanged))]
    public Item currentItem;
    public Item NetworkcurrentItem { get => currentItem; set => GeneratedSyncVarSetter(value, ref currentItem, 1UL, OnItemChanged); }

    private GameObject heldMesh;
    public void Start()
    {
        if (useInitValue)
        {
            // Calls the hook directly, so the starting item is drawn locally only and currentItem
            // itself stays unchanged.
            OnItemChanged(currentItem, new Item(initID));
        }
    }

    private void OnItemChanged(Item oldItem, Item newItem)
    {
        UpdateVisuals(newItem);
    }

    public void UpdateVisuals(Item item)
    {
        ItemData data = item.GetData();
        // An item with no ItemData asset returns here, leaving the previous sprite and mesh in
        // place.
        if (data == null)
        {
            return;
        }

        // The old mesh is removed before a new one is loaded, so this method leaves at most one
        // mesh child at a time.
        if (heldMesh != null) { Destroy(heldMesh); }

        Sprite icon = Resources.Load<Sprite>("Images/" + data.ResourceName);
        // Falls back to Images/item-empty when no sprite matches ResourceName.
        itemImage.sprite = icon != null ? icon : Resources.Load<Sprite>("Images/item-empty");

        GameObject mesh = Resources.Load<GameObject>("Meshs/" + data.ResourceName);
        if (mesh != null)
        {
            heldMesh = Instantiate(mesh, this.transform);
            if(heldMesh.GetComponent<ItemMesh>() != null)
            {
                // The third-person flag is set before UpdateItemMeshes, so the meshes are built
                // with it applied.
                if (isPlayerTPDisplay){
                    heldMesh.GetComponent<ItemMesh>().SetTPMesh(true);
                }
                heldMesh.GetComponent<ItemMesh>().UpdateItemMeshes(item);
            }

            
        }
    }

    [ServerCallback]
    public void SetItem(Item newItem)
    {
        if (!NetworkServer.active) { return; }

        NetworkcurrentItem = newItem;
    }
}
