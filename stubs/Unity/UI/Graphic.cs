// Stand-in for the Unity engine: UnityEngine.UI's drawn elements (Graphic, MaskableGraphic, Image, RawImage).
// Nothing is drawn: they keep their colour, material, sprite and fill.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Dirty calls do nothing in this stub and no mesh is ever built, where Unity queues a canvas
    /// rebuild for them.
    /// </summary>
    public class VertexHelper
    {
        public void Clear() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;

        public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
        public virtual Material material { get => m_Material; set { m_Material = value; SetMaterialDirty(); } }
        public RectTransform rectTransform => (RectTransform)transform;

        public virtual void SetMaterialDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetAllDirty() { SetMaterialDirty(); SetVerticesDirty(); }
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get; set; }
        public float fillAmount { get; set; } = 1f;

        public void SetNativeSize()
        {
            if (sprite != null) rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
