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
        public static GameObject Import(string mapFilePath)
        {
            MapBsp map = MapBsp.Parse(File.ReadAllText(mapFilePath));
            List<Type> types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadedTypes).ToList();
            BspEntity world = map.Entities.FirstOrDefault(e => e.GetClassname() == "worldspawn");
            if (world == null)
                map.Entities.Insert(0, world = new BspEntity { ["classname"] = "worldspawn" });

            var root = new GameObject(Path.GetFileNameWithoutExtension(mapFilePath));
            root.AddComponent(types.Where(t => t.IsSubclassOf(typeof(Worldspawn)) && !t.IsAbstract).OrderBy(t => t.FullName).FirstOrDefault() ?? typeof(Worldspawn));
            NotifyImported(root, map, world);

            var classes = new Dictionary<string, (Type Type, bool IsBrush)>();
            foreach (Type type in types.Where(t => t.IsSubclassOf(typeof(MonoBehaviour)) && !t.IsAbstract))
            {
                if (type.GetCustomAttribute<BrushEntityAttribute>(false) is BrushEntityAttribute brush)
                    classes["func_" + (brush.Name ?? type.Name)] = (type, true);
                else if (type.GetCustomAttribute<PointEntityAttribute>(false) is PointEntityAttribute point)
                    classes[point.Name ?? type.Name] = (type, false);
                else if (type.GetCustomAttribute<PrefabEntityAttribute>(false) is PrefabEntityAttribute prefab)
                    classes[prefab.Name ?? type.Name] = (type, false);
            }

            var brushes = new List<(BspEntity Entity, GameObject GameObject)>();
            foreach (BspEntity entity in map.Entities.Where(e => e != world))
            {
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
                if (entityClass.IsBrush)
                    brushes.Add((entity, gameObject));
            }

            List<MapProcessorBase> processors = types
                .Where(t => t.IsSubclassOf(typeof(MapProcessorBase)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.FullName).Select(t => (MapProcessorBase)Activator.CreateInstance(t)).ToList();
            processors.ForEach(p => p.ProcessWorldSpawnProperties(map, world, root));
            foreach (var (entity, gameObject) in brushes)
                processors.ForEach(p => p.ProcessBrushEntity(map, entity, gameObject));
            return root;
        }

        private static void NotifyImported(GameObject gameObject, MapBsp map, BspEntity entity)
        {
            foreach (var importer in gameObject.GetComponents<MonoBehaviour>().OfType<IOnImportFromMapEntity>())
                importer.OnImportFromMapEntity(map, entity);
        }

        private static IEnumerable<Type> LoadedTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
