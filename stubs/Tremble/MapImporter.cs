// Stand-in for TinyGoose Tremble (not Tremble): the editor's map import, plainly: a worldspawn root with the project's Worldspawn
// class, a child GameObject with the entity class for each brush/point/prefab entity, then every MapProcessorBase of the project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace TinyGoose.Tremble
{
    public static class MapImporter
    {
        private enum EntityKind
        {
            Point,
            Brush,
            Prefab
        }

        public static GameObject Import(string mapFilePath)
        {
            MapBsp map = MapBsp.Parse(File.ReadAllText(mapFilePath));
            List<Type> types = LoadedTypes();
            BspEntity world = map.Entities.FirstOrDefault(e => e.GetClassname() == "worldspawn");
            if (world == null)
            {
                world = new BspEntity { ["classname"] = "worldspawn" };
                map.Entities.Insert(0, world);
            }

            var root = new GameObject(Path.GetFileNameWithoutExtension(mapFilePath));
            Type worldType = types.Where(t => t.IsSubclassOf(typeof(Worldspawn)) && !t.IsAbstract)
                .OrderBy(t => t.FullName).FirstOrDefault() ?? typeof(Worldspawn);
            root.AddComponent(worldType);
            NotifyImported(root, map, world);

            var classes = new Dictionary<string, (Type Type, EntityKind Kind)>();
            foreach (Type type in types.Where(t => t.IsSubclassOf(typeof(MonoBehaviour)) && !t.IsAbstract))
            {
                if (type.GetCustomAttribute<BrushEntityAttribute>(false) is BrushEntityAttribute brush)
                {
                    classes["func_" + (brush.Name ?? type.Name)] = (type, EntityKind.Brush);
                }
                else if (type.GetCustomAttribute<PointEntityAttribute>(false) is PointEntityAttribute point)
                {
                    classes[point.Name ?? type.Name] = (type, EntityKind.Point);
                }
                else if (type.GetCustomAttribute<PrefabEntityAttribute>(false) is PrefabEntityAttribute prefab)
                {
                    classes[prefab.Name ?? type.Name] = (type, EntityKind.Prefab);
                }
            }

            var imported = new List<(BspEntity Entity, GameObject GameObject, EntityKind Kind)>();
            foreach (BspEntity entity in map.Entities)
            {
                if (entity == world)
                {
                    continue;
                }

                string classname = entity.GetClassname();
                if (classname == null || !classes.TryGetValue(classname, out var entityClass))
                {
                    Debug.LogWarning($"Tremble: no entity class for '{classname}', skipped");
                    continue;
                }

                var gameObject = new GameObject(entity.GetString("targetname", classname));
                gameObject.transform.SetParent(root.transform, false);
                gameObject.AddComponent(entityClass.Type);
                NotifyImported(gameObject, map, entity);
                imported.Add((entity, gameObject, entityClass.Kind));
            }

            List<MapProcessorBase> processors = types
                .Where(t => t.IsSubclassOf(typeof(MapProcessorBase)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.FullName).Select(t => (MapProcessorBase)Activator.CreateInstance(t)).ToList();
            processors.ForEach(p => p.OnProcessingStarted(root, map));
            processors.ForEach(p => p.ProcessWorldSpawnProperties(map, world, root));
            foreach (var (entity, gameObject, kind) in imported)
            {
                foreach (MapProcessorBase processor in processors)
                {
                    if (kind == EntityKind.Brush)
                    {
                        processor.ProcessBrushEntity(map, entity, gameObject);
                    }
                    else if (kind == EntityKind.Point)
                    {
                        processor.ProcessPointEntity(map, entity, gameObject);
                    }
                    else
                    {
                        processor.ProcessPrefabEntity(map, entity, gameObject);
                    }
                }
            }

            processors.ForEach(p => p.OnProcessingCompleted(root, map));
            return root;
        }

        private static void NotifyImported(GameObject gameObject, MapBsp map, BspEntity entity)
        {
            foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
            {
                if (behaviour is IOnImportFromMapEntity importer)
                {
                    importer.OnImportFromMapEntity(map, entity);
                }
            }
        }

        private static List<Type> LoadedTypes()
        {
            var types = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    types.AddRange(assembly.GetTypes());
                }
                catch (ReflectionTypeLoadException e)
                {
                    types.AddRange(e.Types.Where(t => t != null));
                }
            }

            return types;
        }
    }
}
