// Stand-in for TextMeshPro (not TextMeshPro): text components hold their string, nothing is laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

public abstract class TMP_Text : MaskableGraphic
{
    [SerializeField] private string _text = "";

    public virtual string text
    {
        get => _text;
        set => _text = value ?? "";
    }

    public void SetText(string sourceText) => text = sourceText;
}

public class TextMeshProUGUI : TMP_Text { }
