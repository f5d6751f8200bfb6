/*
 * Holds the settings that UIFactory.LoadConfigs copies onto the gameplay canvas it builds: render
 * mode, sorting order, plane distance, scaler mode and reference resolution.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Code.Infrastructure.UI
{
    [Config("Configs/UI/CanvasSettings")]
    [CreateAssetMenu(fileName = "CanvasSettings", menuName = "Configs/UI/CanvasSettings")]
    public class CanvasSettings : ScriptableObject
    {
        public RenderMode RenderMode;
        public int OrderInLayer;
        public CanvasScaler.ScaleMode ScaleMode;
        public int ReferenceResolutionX;
        public int ReferenceResolutionY;
        public float PlaneDistance;
    }
}
