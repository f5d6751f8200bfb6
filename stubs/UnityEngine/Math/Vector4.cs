// Stand-in for Unity's UnityEngine math (not Unity): Vector4, a plain four-float value (asset data, shader values).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2}, {3:F2})", x, y, z, w);
    }
}
