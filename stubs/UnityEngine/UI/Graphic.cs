// Stand-in for Unity's UGUI package (not UGUI): graphics hold their fill as plain values; canvas scalers and raycasters hold settings only.
using System;

namespace UnityEngine.UI;

public abstract class Graphic : MonoBehaviour { }

public abstract class MaskableGraphic : Graphic { }

public class Image : MaskableGraphic
{
    [SerializeField] private float _fillAmount = 1f;

    public float fillAmount
    {
        get => _fillAmount;
        set => _fillAmount = Math.Clamp(value, 0f, 1f);
    }
}

public class CanvasScaler : MonoBehaviour
{
    public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

    public ScaleMode uiScaleMode;
    public Vector2 referenceResolution = new Vector2(800f, 600f);
}

public class GraphicRaycaster : MonoBehaviour { }
