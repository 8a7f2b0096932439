// Stand-in for TextMesh Pro (TMPro): text labels, an input field and a dropdown. Nothing is drawn: they keep
// their text, colours, size and selection as the engine stand-in's UI elements do.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    // The colours of a text's four corners.
    public struct VertexGradient
    {
        public Color topLeft;
        public Color topRight;
        public Color bottomLeft;
        public Color bottomRight;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text;

        public virtual string text { get => m_text; set { m_text = value; SetVerticesDirty(); } }
        public float fontSize { get; set; } = 36f;
        public Color32 outlineColor { get; set; }
        public VertexGradient colorGradient { get; set; }
        public bool enableVertexGradient { get; set; }

        public void SetText(string sourceText) => text = sourceText;
    }

    // A text on a canvas.
    public class TextMeshProUGUI : TMP_Text
    {
    }

    // A text placed in the world.
    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [SerializeField] string m_Text = "";

        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public int caretPosition { get; set; }

        public void MoveToEndOfLine(bool shift, bool ctrl) => caretPosition = text.Length;
    }

    public class TMP_Dropdown : Selectable
    {
        readonly List<string> options = new List<string>();
        int m_Value;

        public int value { get => m_Value; set => m_Value = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1); }

        // The option list opens only when clicked, and there is no pointer here.
        public bool IsExpanded => false;

        public void AddOptions(List<string> labels) => options.AddRange(labels);

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }

        // Shows the chosen option's label; nothing is drawn here.
        public void RefreshShownValue()
        {
        }
    }
}
