// Stand-in for Unity's UI modules (not Unity's UGUI): canvas settings as plain values, nothing is laid out or drawn.
namespace UnityEngine;

public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera }

public sealed class Canvas : Behaviour
{
    public RenderMode renderMode;
    public int sortingOrder;
    public float planeDistance = 100f;
    public Camera worldCamera;
}

public sealed class CanvasGroup : Behaviour
{
    public float alpha = 1f;
    public bool interactable = true;
    public bool ignoreParentGroups;
}
