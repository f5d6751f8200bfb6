// Stand-in for Unity's UGUI package (not UGUI): graphics hold their color, fill and text as plain values.
using System;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
        public bool raycastTarget = true;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private float _fillAmount = 1f;

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Math.Clamp(value, 0f, 1f);
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string _text = "";

        public virtual string text
        {
            get => _text;
            set => _text = value ?? "";
        }
    }
}
