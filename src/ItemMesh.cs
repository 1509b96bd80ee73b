using UnityEngine;

/// <summary>
/// On item mesh prefabs: switches between the first- and third-person meshes and hides the parts
/// of the item already used up.
/// </summary>
public class ItemMesh : MonoBehaviour
{
    /// <summary>
    /// The item's parts, in the order they come off (a loaf's slices, an apple's pieces).
    /// </summary>
    [SerializeField] private GameObject[] displayLevels;
    [SerializeField] private GameObject tpMesh;
    [SerializeField] private GameObject fpMesh;

    public void SetTPMesh(bool on)
    {
        tpMesh.SetActive(on);
        fpMesh.SetActive(!on);
    }

    /// <summary>
    /// DisplayLevel parts are gone from the start, and one more for every CutsToSpawn cuts.
    /// </summary>
    public void UpdateItemMeshes(Item item)
    {
        ItemData data = item.GetData();
        int gone = item.DisplayLevel + (data.CutsToSpawn > 0 ? item.NumTimesCut / data.CutsToSpawn : 0);
        for (int i = 0; i < displayLevels.Length; i++)
            displayLevels[i].SetActive(i >= gone);
    }
}
