// Stand-in for Reflex (not Reflex): container builder, container with parents, constructor and [Inject] member injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Reflex.Enums;
using Reflex.Injectors;

namespace Reflex.Enums
{
    /// <summary>
    /// Only Singleton exists here, while Reflex's Lifetime also offers Transient and Scoped.
    /// </summary>
    public enum Lifetime { Singleton }

    public enum Resolution { Lazy, Eager }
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
        public Resolution Resolution;
        public object Instance;
        public Container Owner;
    }

    public sealed class ContainerBuilder
    {
        private readonly List<Binding> _bindings = new();
        private Container _parent;

        public event Action<Container> OnContainerBuilt;

        public ContainerBuilder SetParent(Container parent)
        {
            _parent = parent;
            return this;
        }

        public ContainerBuilder RegisterType(Type type, Lifetime lifetime, Resolution resolution) => RegisterType(type, new[] { type }, lifetime, resolution);

        /// <summary>
        /// The lifetime argument is ignored in this stub: each type binding builds one instance, on
        /// first resolve or at Build when eager, and then keeps it. In Reflex, a transient
        /// registration gives a new instance on every resolve.
        /// </summary>
        public ContainerBuilder RegisterType(Type type, Type[] contracts, Lifetime lifetime, Resolution resolution)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new ArgumentException($"Reflex: cannot register abstract type {type.FullName} as a type to construct");
            return Add(new Binding { Concrete = type, Contracts = contracts, Resolution = resolution });
        }

        public ContainerBuilder RegisterValue(object value, params Type[] contracts)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value), "Reflex: cannot register a null value");
            var type = value.GetType();
            return Add(new Binding { Concrete = type, Contracts = contracts.Length == 0 ? new[] { type } : contracts, Instance = value });
        }

        public Container Build() => Build(false);

        internal Container Build(bool asRoot)
        {
            var container = new Container(_parent, _bindings);
            if (asRoot)
                Container.RootContainer = container;
            foreach (var binding in _bindings.Where(b => b.Resolution == Resolution.Eager && b.Instance == null))
                container.Get(binding);
            OnContainerBuilt?.Invoke(container);
            return container;
        }

        private ContainerBuilder Add(Binding binding)
        {
            foreach (var contract in binding.Contracts.Where(c => !c.IsAssignableFrom(binding.Concrete)))
                throw new ArgumentException($"Reflex: {binding.Concrete.FullName} does not implement contract {contract.FullName}");
            _bindings.Add(binding);
            return this;
        }
    }

    public sealed class Container : IDisposable
    {
        private static readonly HashSet<Type> _constructing = new();
        private readonly Container _parent;
        private readonly List<Binding> _bindings;
        private readonly List<Container> _children = new();
        private readonly List<IDisposable> _disposables = new();
        private bool _disposed;

        public static Container RootContainer { get; internal set; }

        internal Container(Container parent, List<Binding> bindings)
        {
            _parent = parent;
            parent?._children.Add(this);
            _bindings = bindings;
            foreach (var binding in bindings)
            {
                binding.Owner = this;
                if (binding.Instance is IDisposable disposable && !_disposables.Contains(disposable))
                    _disposables.Add(disposable);
            }
        }

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type contract)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(Container), $"Reflex: resolving {contract.FullName} from a disposed container");
            if (contract == typeof(Container))
                return this;
            if (Find(contract) is Binding binding)
                return Get(binding);
            if (ElementOf(contract) is not Type element)
                throw new InvalidOperationException($"Reflex: nothing is registered for contract {contract.FullName} in this container or its parents");
            var all = All(element).Select(Get).ToArray();
            var array = Array.CreateInstance(element, all.Length);
            Array.Copy(all, array, all.Length);
            return array;
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            foreach (var child in _children.ToArray().Reverse())
                child.Dispose();
            _parent?._children.Remove(this);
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
                RootContainer = null;
        }

        internal object Get(Binding binding)
        {
            if (binding.Instance != null)
                return binding.Instance;
            var owner = binding.Owner;
            var instance = owner.Construct(binding.Concrete);
            if (instance is IDisposable disposable)
                owner._disposables.Add(disposable);
            return binding.Instance ??= instance;
        }

        private object Construct(Type concrete)
        {
            if (!_constructing.Add(concrete))
                throw new InvalidOperationException($"Reflex: circular dependency while constructing {concrete.FullName}");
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
                var instance = ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray(), null);
                AttributeInjector.Inject(instance, this);
                return instance;
            }
            finally
            {
                _constructing.Remove(concrete);
            }
        }

        private Binding Find(Type contract) => _bindings.LastOrDefault(b => b.Contracts.Contains(contract)) ?? _parent?.Find(contract);

        private IEnumerable<Binding> All(Type contract) =>
            (_parent?.All(contract) ?? Enumerable.Empty<Binding>()).Concat(_bindings.Where(b => b.Contracts.Contains(contract)));

        private bool CanResolve(Type type) => type == typeof(Container) || Find(type) != null || ElementOf(type) != null;

        private static Type ElementOf(Type type) =>
            type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? type.GetGenericArguments()[0] : null;
    }
}
