/*
 * Describes one item instance: an ID plus progress values. These values are seeded from the
 * ItemData asset named after that ID, with fixed defaults when no such asset exists.
 */
using DG.Tweening;
using UnityEngine;

[System.Serializable]
public struct Item
{
    /// <summary>
    /// Member names double as file names under Items. Numeric values follow declaration order, so
    /// inserting a member ahead of others renumbers every later member wherever the numbers are
    /// stored.
    /// </summary>
    public enum ItemID
    {
        EMPTY,
        RAW_BEEF,
        BEEF,
        KITCHEN_KNIFE,
        LETTUCE,
        TACO,
        BLOCK_CHEESE,
        SHREDDED_CHEESE,
        GREASE_BOTTLE,
        INSTANT_RISE_DOUGH,
        CARROT,
        BREADLOAF,
        BREADSLICE,
        SLICEDLOAF,
        SPATULA,
        APPLE,
        APPLE_SLICE,
        DOUGHBALL,
        CINCAN,
        RAWAPPLEPIE,
        COOKEDAPPLEPIE,
        HOT_POTATO,
        ONION_GRENADE,
        BEER,
        PAN,

        // Add more item IDs here as needed
    }

    public ItemID ID;
    public float TimeToCook;
    public float TimeToFlip;
    public float AmountGrated;
    public float NumTimesGrated;
    public int NumTimesCut;
    public int DisplayLevel;
    public float fillament;
    public bool Spins;

    public Item(ItemID id)
    {
        ID = id;
        NumTimesCut = 0;
        NumTimesGrated = 0;
        // For example, CARROT loads Items/CARROT. GetData repeats this lookup on each call rather
        // than keeping the result.
        ItemData data = Resources.Load<ItemData>("Items/" + id.ToString());
        TimeToCook = data != null ? data.BaseTimeToCook : 30f;
        TimeToFlip = data != null ? data.BaseTimeToFlip : 10f;
        DisplayLevel = data != null ? data.InitDisplayLevel : 0;
        // Without an asset, the fallbacks are cook time 30, flip time 10, display level 0, grate
        // amount 300 and fillament 4.
        AmountGrated = data != null ? data.MAXGRATE : 300f;
        fillament = data != null ? data.MAXFILLAMENT : 4f;
        Spins = data != null ? data.Spins : false;
    }

    public ItemData GetData()
    {
        return Resources.Load<ItemData>("Items/" + ID.ToString());
    }

    public bool IsEmpty {  get { return ID == ItemID.EMPTY; } }

    public Item UpgradeToNextItem()
    {
        // A fresh Item is built, so counters such as NumTimesCut restart at zero and the timings
        // come from the next item's asset.
        return new Item(GetData().NextItemID);
    }

    public ItemID GetNextItemID()
    {
        return GetData().NextItemID;
    }

    public void Print()
    {
        Debug.Log("Item ID: " + ID.ToString() + "\nNext ID: " + GetData().NextItemID.ToString() + "\nTime to Cook: " + TimeToCook.ToString() + "\nAmount Grated: " + AmountGrated.ToString() + "\nTimes Grated: " + NumTimesGrated.ToString() + "\nCan put on food: " + GetData().CanPutOnFood.ToString());
    }
}
