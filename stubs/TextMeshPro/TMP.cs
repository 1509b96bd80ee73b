// Stand-in for TextMeshPro (TMPro), written for this project from what its code calls; not the
// package's code. No mesh is built: textBounds is measured plainly from the text.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }
}

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] string m_text = "";
        [SerializeField] float m_fontSize = 36;
        public virtual string text { get => m_text; set => m_text = value ?? ""; }

        /// <summary>Width = characters * fontSize * 0.5, height = fontSize (zero for empty text).</summary>
        public Bounds textBounds => m_text.Length == 0 ? new Bounds() :
            new Bounds(Vector3.zero, new Vector3(m_text.Length * m_fontSize * 0.5f, m_fontSize, 0));

        /// <summary>The bounds always follow the current text, so there is nothing to rebuild.</summary>
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [SerializeField] string m_Text = "";
        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();

        /// <summary>Setting a different text raises onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set { value ??= ""; if (value == m_Text) return; m_Text = value; onValueChanged.Invoke(value); }
        }

        /// <summary>The host's typing: when interactable and active, sets the text.</summary>
        public void Type(string value)
        {
            if (!interactable || !isActiveAndEnabled) return;
            text = value;
        }
    }
}
