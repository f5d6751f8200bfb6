// Stand-in for TinyGoose Tremble (not Tremble): the entity attributes, the worldspawn base, the import hooks and map processors.
using System;
using UnityEngine;

namespace TinyGoose.Tremble
{
    public enum BrushType { Solid, Trigger, Invisible }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PointEntityAttribute : Attribute
    {
        public PointEntityAttribute(string name = null, string category = null)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class BrushEntityAttribute : Attribute
    {
        public BrushEntityAttribute(string name = null, string category = null, BrushType type = BrushType.Solid)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PrefabEntityAttribute : Attribute
    {
        public PrefabEntityAttribute(string name = null, string category = null)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public interface IOnImportFromMapEntity
    {
        void OnImportFromMapEntity(MapBsp mapBsp, BspEntity entity);
    }

    public class Worldspawn : MonoBehaviour
    {
    }

    public abstract class MapProcessorBase
    {
        public virtual void ProcessWorldSpawnProperties(MapBsp mapBsp, BspEntity entity, GameObject rootGameObject)
        {
        }

        public virtual void ProcessBrushEntity(MapBsp mapBsp, BspEntity entity, GameObject brush)
        {
        }
    }
}
