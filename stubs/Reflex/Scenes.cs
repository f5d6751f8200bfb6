// Stand-in for Reflex (not Reflex): scene containers built on SceneManager.sceneLoaded, project scope, GameObject injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Reflex.Attributes;
using Reflex.Core;
using Reflex.Injectors;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Reflex.Core
{
    /// <summary>
    /// Builds a container per loaded scene: installers on the first ProjectScope build the root
    /// container, a queued pre-install for the scene path runs next, then the other installers, and
    /// every behaviour gets attribute injection; containers are disposed when their scene unloads.
    /// </summary>
    public class ProjectScope : MonoBehaviour
    {
    }

    public static class ReflexSceneManager
    {
        private static readonly Dictionary<string, Queue<Action<Scene, ContainerBuilder>>> _preInstalls = new();
        private static readonly Dictionary<int, Container> _sceneContainers = new();
        private static bool _hooked;

        public static void PreInstallScene(string sceneAddress, Action<Scene, ContainerBuilder> builder)
        {
            if (!_preInstalls.TryGetValue(sceneAddress, out var queue))
                _preInstalls[sceneAddress] = queue = new();
            queue.Enqueue(builder);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Hook()
        {
            if (_hooked)
                return;
            _hooked = true;
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += scene =>
            {
                if (_sceneContainers.Remove(scene.handle, out var container))
                    container.Dispose();
            };
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            try
            {
                var behaviours = scene.GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)).ToList();
                var scopes = behaviours.OfType<ProjectScope>().Select(s => s.gameObject).ToList();
                // The root container comes from a ProjectScope in the first loaded scene that has
                // one; Reflex itself takes it from a prefab in Resources.
                if (Container.RootContainer == null && scopes.Count > 0)
                {
                    var projectBuilder = new ContainerBuilder();
                    foreach (var installer in scopes[0].GetComponents<MonoBehaviour>().OfType<IInstaller>())
                        installer.InstallBindings(projectBuilder);
                    projectBuilder.Build(true);
                }
                var builder = new ContainerBuilder().SetParent(Container.RootContainer);
                if (_preInstalls.TryGetValue(scene.path, out var queue) && queue.Count > 0)
                    queue.Dequeue()(scene, builder);
                foreach (var installer in behaviours.Where(b => !scopes.Contains(b.gameObject)).OfType<IInstaller>())
                    installer.InstallBindings(builder);
                var container = builder.Build();
                _sceneContainers[scene.handle] = container;
                foreach (var behaviour in behaviours)
                    AttributeInjector.Inject(behaviour, container);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

namespace Reflex.Injectors
{
    public static class GameObjectInjector
    {
        public static void InjectRecursive(GameObject gameObject, Container container)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
                AttributeInjector.Inject(behaviour, container);
        }

        public static void InjectRecursiveMany(List<GameObject> gameObjects, Container container) => gameObjects.ForEach(g => InjectRecursive(g, container));
    }

    public static class AttributeInjector
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, MemberInfo[]> _members = new();

        public static void Inject(object obj, Container container)
        {
            foreach (var member in MembersOf(obj.GetType()))
            {
                if (member is FieldInfo field)
                    field.SetValue(obj, container.Resolve(field.FieldType));
                else if (member is PropertyInfo property)
                    property.SetValue(obj, container.Resolve(property.PropertyType));
                else if (member is MethodInfo method)
                    method.Invoke(obj, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Select(p => container.Resolve(p.ParameterType)).ToArray(), null);
            }
        }

        private static MemberInfo[] MembersOf(Type type)
        {
            if (_members.TryGetValue(type, out var members))
                return members;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                chain.Insert(0, t);
            IEnumerable<MemberInfo> Marked(Func<Type, IEnumerable<MemberInfo>> get) => chain.SelectMany(get).Where(m => m.IsDefined(typeof(InjectAttribute), false));
            return _members[type] = Marked(t => t.GetFields(Flags)).Concat(Marked(t => t.GetProperties(Flags))).Concat(Marked(t => t.GetMethods(Flags))).ToArray();
        }
    }
}
