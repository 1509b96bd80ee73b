using UnityEngine;
using TMPro;

public class NameTextHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private RectTransform backgroundImage;


    private void Start() {

        UpdateTextLength();
    }


    public void UpdateTextLength()
    {
        // Forces layout now so textBounds reflects the current name, not the previous mesh.
        nameText.ForceMeshUpdate();

        float textLength = nameText.textBounds.size.x;

        Debug.Log("Name text length: " + textLength);

        // Adds 12 units of padding; a 100-wide name gives a 112 by 100 background.
        backgroundImage.sizeDelta = new Vector2(textLength + 12, 100);
    }
}
