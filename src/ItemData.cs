/*
 * Per-item settings asset. Item finds it at Items/ followed by the ItemID name, so the asset's
 * location and name must match that path.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Item Data", menuName = "Too Many Cooks/ItemData")]
public class ItemData : ScriptableObject
{
    public Item.ItemID ID;
    public string DisplayName;
    /// <summary>
    /// Base name that ItemDisplay uses for both the sprite under Images and the mesh prefab under
    /// Meshs.
    /// </summary>
    public string ResourceName;
    public float MAXGRATE = 300f;
    public float MAXTIMESGRATE = 3f;
    public float BaseTimeToCook = 30f;
    public float BaseTimeToFlip = 10f;
    public bool IsCookableFromOven;
    public bool IsCookableFromStove;
    public Item.ItemID NextItemID;
    public bool CanPutOnFood;
    public bool CanCut;
    public int MAXCUTS;
    public float MAXFILLAMENT;
    public int CutsToSpawn;
    public string TopText;
    public int InitDisplayLevel;
    public bool Spins;
    public bool Sticky;
}
