// Stand-in for Reflex (not Reflex): container builder, container with parents, constructor and [Inject] member injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Reflex.Enums;
using Reflex.Injectors;

namespace Reflex.Enums
{
    public enum Lifetime
    {
        Singleton,
        Transient,
        Scoped
    }

    public enum Resolution
    {
        Lazy,
        Eager
    }
}

namespace Reflex.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InjectAttribute : Attribute
    {
    }
}

namespace Reflex.Core
{
    public interface IInstaller
    {
        void InstallBindings(ContainerBuilder containerBuilder);
    }

    internal sealed class Binding
    {
        public Type Concrete;
        public Type[] Contracts;
        public Lifetime Lifetime;
        public Resolution Resolution;
        public bool HasInstance;
        public object Instance;
        public Container Owner;
        public Dictionary<Container, object> Scoped;
    }

    public sealed class ContainerBuilder
    {
        private readonly List<Binding> _bindings = new List<Binding>();
        private Container _parent;

        public event Action<Container> OnContainerBuilt;

        public ContainerBuilder SetParent(Container parent)
        {
            _parent = parent;
            return this;
        }

        public ContainerBuilder RegisterType(Type type, Lifetime lifetime, Resolution resolution) =>
            RegisterType(type, new[] { type }, lifetime, resolution);

        public ContainerBuilder RegisterType(Type type, Type[] contracts, Lifetime lifetime, Resolution resolution)
        {
            if (type.IsAbstract || type.IsInterface)
            {
                throw new ArgumentException($"Reflex: cannot register abstract type {type.FullName} as a type to construct");
            }
            Check(type, contracts);
            _bindings.Add(new Binding { Concrete = type, Contracts = contracts, Lifetime = lifetime, Resolution = resolution });
            return this;
        }

        public ContainerBuilder RegisterValue(object value, params Type[] contracts)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value), "Reflex: cannot register a null value");
            }
            contracts = contracts.Length == 0 ? new[] { value.GetType() } : contracts;
            Check(value.GetType(), contracts);
            _bindings.Add(new Binding
            {
                Concrete = value.GetType(), Contracts = contracts, Lifetime = Lifetime.Singleton, HasInstance = true, Instance = value
            });
            return this;
        }

        public Container Build() => Build(false);

        internal Container Build(bool asRoot)
        {
            var container = new Container(_parent, _bindings);
            if (asRoot)
            {
                Container.RootContainer = container;
            }
            foreach (var binding in _bindings.Where(b => b.Resolution == Resolution.Eager && !b.HasInstance))
            {
                container.Get(binding);
            }
            OnContainerBuilt?.Invoke(container);
            return container;
        }

        private static void Check(Type type, Type[] contracts)
        {
            foreach (var contract in contracts.Where(c => !c.IsAssignableFrom(type)))
            {
                throw new ArgumentException($"Reflex: {type.FullName} does not implement contract {contract.FullName}");
            }
        }
    }

    public sealed class Container : IDisposable
    {
        private static readonly HashSet<Type> _constructing = new HashSet<Type>();
        private readonly List<Binding> _bindings;
        private readonly List<Container> _children = new List<Container>();
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private bool _disposed;

        public static Container RootContainer { get; internal set; }

        internal Container Parent { get; }

        internal Container(Container parent, List<Binding> bindings)
        {
            Parent = parent;
            parent?._children.Add(this);
            _bindings = bindings;
            foreach (var binding in bindings)
            {
                binding.Owner = this;
                if (binding.HasInstance && binding.Instance is IDisposable disposable && !_disposables.Contains(disposable))
                {
                    _disposables.Add(disposable);
                }
            }
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type contract)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(Container), $"Reflex: resolving {contract.FullName} from a disposed container");
            }
            if (contract == typeof(Container))
            {
                return this;
            }
            var binding = Find(contract);
            if (binding != null)
            {
                return Get(binding);
            }
            if (ElementOf(contract) is Type element)
            {
                var all = All(element).ToList();
                var array = Array.CreateInstance(element, all.Count);
                for (int i = 0; i < all.Count; i++)
                {
                    array.SetValue(Get(all[i]), i);
                }
                return array;
            }
            throw new InvalidOperationException($"Reflex: nothing is registered for contract {contract.FullName} in this container or its parents");
        }

        internal object Construct(Type concrete)
        {
            if (!_constructing.Add(concrete))
            {
                throw new InvalidOperationException($"Reflex: circular dependency while constructing {concrete.FullName}");
            }
            try
            {
                var ctors = concrete.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToList();
                var ctor = ctors.FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
                if (ctor == null)
                {
                    var missing = ctors.Count == 0
                        ? "no public constructor"
                        : string.Join(", ", ctors[0].GetParameters().Where(p => !CanResolve(p.ParameterType)).Select(p => p.ParameterType.FullName));
                    throw new InvalidOperationException($"Reflex: cannot construct {concrete.FullName}: unresolved {missing}");
                }
                var args = ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
                var instance = ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, args, null);
                AttributeInjector.Inject(instance, this);
                return instance;
            }
            finally
            {
                _constructing.Remove(concrete);
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            foreach (var child in _children.ToArray().Reverse())
            {
                child.Dispose();
            }
            Parent?._children.Remove(this);
            for (int i = _disposables.Count - 1; i >= 0; i--)
            {
                try
                {
                    _disposables[i].Dispose();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
            _disposables.Clear();
            if (RootContainer == this)
            {
                RootContainer = null;
            }
        }

        internal object Get(Binding binding)
        {
            if (binding.HasInstance)
            {
                return binding.Instance;
            }
            switch (binding.Lifetime)
            {
                case Lifetime.Singleton:
                    var instance = binding.Owner.Track(binding.Owner.Construct(binding.Concrete));
                    if (!binding.HasInstance)
                    {
                        binding.Instance = instance;
                        binding.HasInstance = true;
                    }
                    return binding.Instance;
                case Lifetime.Scoped:
                    binding.Scoped ??= new Dictionary<Container, object>();
                    if (!binding.Scoped.TryGetValue(this, out var scoped))
                    {
                        scoped = Track(Construct(binding.Concrete));
                        binding.Scoped[this] = scoped;
                    }
                    return scoped;
                default:
                    return Track(Construct(binding.Concrete));
            }
        }

        private object Track(object instance)
        {
            if (instance is IDisposable disposable)
            {
                _disposables.Add(disposable);
            }
            return instance;
        }

        private Binding Find(Type contract) =>
            _bindings.LastOrDefault(b => b.Contracts.Contains(contract)) ?? Parent?.Find(contract);

        private IEnumerable<Binding> All(Type contract) =>
            (Parent?.All(contract) ?? Enumerable.Empty<Binding>()).Concat(_bindings.Where(b => b.Contracts.Contains(contract)));

        private bool CanResolve(Type type) => type == typeof(Container) || Find(type) != null || ElementOf(type) != null;

        private static Type ElementOf(Type type) =>
            type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? type.GetGenericArguments()[0] : null;
    }
}
