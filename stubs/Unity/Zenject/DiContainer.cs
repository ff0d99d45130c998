// Stand-in for Zenject.DiContainer (Zenject DI framework): bindings, resolving, constructor/field/property/method
// injection, prefab instantiation (clone kept inactive, injected, then activated) and the scene kernel's lifecycle lists.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class TypeValuePair
    {
        public Type Type;
        public object Value;

        public TypeValuePair(Type type, object value) { Type = type; Value = value; }
    }

    internal enum BindKind { New, Instance, Prefab, Factory }

    internal sealed class Binding
    {
        internal readonly List<Type> Contracts = new List<Type>();
        internal Type Concrete;
        internal BindKind Kind;
        internal object Instance;
        internal Object Prefab;
        internal Transform Parent;
        internal bool Single, NonLazy;
        internal Binding Product;      // BindFactory: how each created object is made
        internal object Cached;
        internal bool Made, Creating;

        internal void SetPrefab(Object prefab)
        {
            if (prefab == null)
                throw new ZenjectException($"Received null prefab during bind command for '{DiContainer.Pretty(Concrete)}'");
            Kind = BindKind.Prefab;
            Prefab = prefab;
        }
    }

    public class DiContainer
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private sealed class TypeInfo
        {
            internal readonly List<(FieldInfo field, bool optional)> Fields = new List<(FieldInfo, bool)>();
            internal readonly List<(PropertyInfo property, bool optional)> Properties = new List<(PropertyInfo, bool)>();
            internal readonly List<MethodInfo> Methods = new List<MethodInfo>();
        }

        private static readonly Dictionary<Type, TypeInfo> typeInfos = new Dictionary<Type, TypeInfo>();

        /// <summary>
        /// The container starts with no bindings. Zenject's container binds itself as DiContainer,
        /// but here a DiContainer dependency resolves only if something binds it FromInstance.
        /// </summary>
        private readonly List<Binding> bindings = new List<Binding>();
        private readonly List<Type> chain = new List<Type>();
        private HashSet<object> injectedWhileBuilding;
        private List<ITickable> tickables = new List<ITickable>();
        private List<IInitializable> initializables = new List<IInitializable>();
        private List<IDisposable> disposables = new List<IDisposable>();
        private bool initialized, disposed;

        /// <summary>Parent of objects made from prefabs by bindings and InstantiatePrefab; null is the scene root.</summary>
        public Transform DefaultParent { get; set; }

        // ---------------- binding ----------------

        public ConcreteBinderGeneric<TContract> Bind<TContract>() =>
            new ConcreteBinderGeneric<TContract>(AddBinding(typeof(TContract), typeof(TContract)));

        public ConcreteBinderGeneric<TContract> BindInterfacesAndSelfTo<TContract>() =>
            new ConcreteBinderGeneric<TContract>(AddBinding(typeof(TContract), typeof(TContract).GetInterfaces().Append(typeof(TContract)).ToArray()));

        public ConcreteBinderGeneric<TContract> BindInterfacesTo<TContract>() =>
            new ConcreteBinderGeneric<TContract>(AddBinding(typeof(TContract), typeof(TContract).GetInterfaces()));

        public FactoryToChoiceBinder<TContract> BindFactory<TContract, TFactory>()
            where TFactory : PlaceholderFactory<TContract> => AddFactory<TContract>(typeof(TFactory));

        public FactoryToChoiceBinder<TContract> BindFactory<TParam1, TContract, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TContract> => AddFactory<TContract>(typeof(TFactory));

        public FactoryToChoiceBinder<TContract> BindFactory<TParam1, TParam2, TContract, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TContract> => AddFactory<TContract>(typeof(TFactory));

        public FactoryToChoiceBinder<TContract> BindFactory<TParam1, TParam2, TParam3, TContract, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TParam3, TContract> => AddFactory<TContract>(typeof(TFactory));

        private Binding AddBinding(Type concrete, params Type[] contracts)
        {
            var binding = new Binding { Concrete = concrete, Kind = BindKind.New };
            binding.Contracts.AddRange(contracts);
            bindings.Add(binding);
            return binding;
        }

        private FactoryToChoiceBinder<TContract> AddFactory<TContract>(Type factoryType)
        {
            var binding = AddBinding(factoryType, factoryType);
            binding.Kind = BindKind.Factory;
            binding.Single = true;
            binding.Product = new Binding { Concrete = typeof(TContract), Kind = BindKind.New };
            return new FactoryToChoiceBinder<TContract>(binding.Product);
        }

        // ---------------- resolving ----------------

        public TContract Resolve<TContract>() => (TContract)Resolve(typeof(TContract));

        public object Resolve(Type contractType) => ResolveType(contractType, false, out _);

        public TContract TryResolve<TContract>() where TContract : class => (TContract)ResolveType(typeof(TContract), true, out _);

        public List<TContract> ResolveAll<TContract>() =>
            bindings.Where(b => b.Contracts.Contains(typeof(TContract))).ToList().Select(b => (TContract)Get(b, null)).ToList();

        private object ResolveType(Type type, bool optional, out bool found)
        {
            found = true;
            Binding match = null;
            foreach (var binding in bindings)
            {
                if (!binding.Contracts.Contains(type)) continue;
                if (match != null) throw Error($"Found multiple matches when only one was expected for type '{Pretty(type)}'");
                match = binding;
            }
            if (match != null) return Get(match, null);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(LazyInject<>))
                return Activator.CreateInstance(type, this);
            found = false;
            if (optional) return null;
            throw Error($"Unable to resolve '{Pretty(type)}'");
        }

        private object Get(Binding binding, List<TypeValuePair> args)
        {
            if (binding.Made) return binding.Cached;
            switch (binding.Kind)
            {
                case BindKind.Instance:
                    binding.Made = true;
                    binding.Cached = binding.Instance;
                    if (!(binding.Instance is DiContainer) && !(binding.Instance is Object o && o == null)
                        && injectedWhileBuilding?.Contains(binding.Instance) != true)
                        Inject(binding.Instance);
                    return binding.Instance;
                case BindKind.Factory:
                    var factory = Instantiate(binding.Concrete, null, null);
                    ((IPlaceholderFactory)factory).Attach(this, binding.Product);
                    binding.Made = true;
                    binding.Cached = factory;
                    return factory;
            }
            if (binding.Creating)
                throw Error($"Found circular dependency when creating type '{Pretty(binding.Concrete)}'");
            binding.Creating = true;
            try
            {
                if (binding.Kind == BindKind.Prefab)
                {
                    var component = CreateFromPrefab(binding.Prefab, binding.Parent ?? DefaultParent, binding.Concrete, args, out _);
                    if (binding.Single) { binding.Made = true; binding.Cached = component; }
                    return component;
                }
                return Instantiate(binding.Concrete, args, binding.Single ? made => { binding.Made = true; binding.Cached = made; } : null);
            }
            finally
            {
                binding.Creating = false;
            }
        }

        internal object CreateProduct(Binding product, List<TypeValuePair> args) => Get(product, args);

        // ---------------- creating and injecting ----------------

        public TContract Instantiate<TContract>(IEnumerable<object> extraArgs = null) =>
            (TContract)Instantiate(typeof(TContract), ArgList(extraArgs), null);

        public object Instantiate(Type concreteType, IEnumerable<object> extraArgs = null) =>
            Instantiate(concreteType, ArgList(extraArgs), null);

        public void Inject(object injectable) => Inject(injectable, null);

        public void Inject(object injectable, IEnumerable<object> extraArgs)
        {
            chain.Add(injectable.GetType());
            try { InjectInto(injectable, ArgList(extraArgs)); }
            finally { chain.RemoveAt(chain.Count - 1); }
        }

        /// <summary>Injects every MonoBehaviour on the object and its children (inactive ones too), children first.</summary>
        public void InjectGameObject(GameObject gameObject)
        {
            foreach (var behaviour in CollectBehaviours(gameObject, new List<MonoBehaviour>()))
                Inject(behaviour);
        }

        public GameObject InstantiatePrefab(Object prefab) => InstantiatePrefab(prefab, DefaultParent);

        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform)
        {
            CreateFromPrefab(prefab, parentTransform, null, null, out var clone);
            return clone;
        }

        public TContract InstantiatePrefabForComponent<TContract>(Object prefab) =>
            InstantiatePrefabForComponent<TContract>(prefab, DefaultParent, null);

        public TContract InstantiatePrefabForComponent<TContract>(Object prefab, IEnumerable<object> extraArgs) =>
            InstantiatePrefabForComponent<TContract>(prefab, DefaultParent, extraArgs);

        public TContract InstantiatePrefabForComponent<TContract>(Object prefab, Transform parentTransform) =>
            InstantiatePrefabForComponent<TContract>(prefab, parentTransform, null);

        public TContract InstantiatePrefabForComponent<TContract>(Object prefab, Transform parentTransform, IEnumerable<object> extraArgs) =>
            (TContract)(object)CreateFromPrefab(prefab, parentTransform, typeof(TContract), ArgList(extraArgs), out _);

        private static List<TypeValuePair> ArgList(IEnumerable<object> extraArgs)
        {
            if (extraArgs == null) return null;
            var list = new List<TypeValuePair>();
            foreach (var arg in extraArgs)
            {
                if (arg == null) throw new ZenjectException("Extra arguments given as objects cannot be null (their type is unknown)");
                list.Add(new TypeValuePair(arg.GetType(), arg));
            }
            return list;
        }

        private object Instantiate(Type type, List<TypeValuePair> args, Action<object> afterConstruction)
        {
            chain.Add(type);
            try
            {
                if (typeof(Component).IsAssignableFrom(type))
                    throw Error($"Cannot create component '{Pretty(type)}' with new; bind it FromInstance or FromComponentInNewPrefab");
                if (type.IsAbstract || type.IsInterface)
                    throw Error($"Cannot instantiate abstract type '{Pretty(type)}'; bind a concrete type or an instance");
                var constructor = PickConstructor(type);
                var parameters = constructor.GetParameters();
                var values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    var parameter = parameters[i];
                    values[i] = Value(parameter.ParameterType, args, parameter.HasDefaultValue || IsOptional(parameter), out bool found);
                    if (!found) values[i] = parameter.HasDefaultValue ? parameter.DefaultValue : Default(parameter.ParameterType);
                }
                var instance = constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, values, null);
                afterConstruction?.Invoke(instance);
                InjectInto(instance, args);
                return instance;
            }
            finally
            {
                chain.RemoveAt(chain.Count - 1);
            }
        }

        private ConstructorInfo PickConstructor(Type type)
        {
            var all = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var marked = all.Where(c => c.IsDefined(typeof(InjectAttribute), false)).ToList();
            if (marked.Count > 1) throw Error($"Found multiple constructors marked [Inject] on type '{Pretty(type)}'");
            if (marked.Count == 1) return marked[0];
            var publics = all.Where(c => c.IsPublic).OrderBy(c => c.GetParameters().Length).ToList();
            if (publics.Count > 0) return publics[0];
            if (all.Length == 1) return all[0];
            throw Error($"Found no public constructor on type '{Pretty(type)}'");
        }

        /// <summary>Fields, then properties, then [Inject] methods; base classes first. Extra args must all be used.</summary>
        private void InjectInto(object target, List<TypeValuePair> args)
        {
            injectedWhileBuilding?.Add(target);
            var info = GetTypeInfo(target.GetType());
            foreach (var (field, optional) in info.Fields)
            {
                var value = Value(field.FieldType, args, optional, out bool found);
                if (found) field.SetValue(target, value);
            }
            foreach (var (property, optional) in info.Properties)
            {
                var value = Value(property.PropertyType, args, optional, out bool found);
                if (found) property.SetValue(target, value);
            }
            foreach (var method in info.Methods)
            {
                var parameters = method.GetParameters();
                var values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    var parameter = parameters[i];
                    values[i] = Value(parameter.ParameterType, args, parameter.HasDefaultValue || IsOptional(parameter), out bool found);
                    if (!found) values[i] = parameter.HasDefaultValue ? parameter.DefaultValue : Default(parameter.ParameterType);
                }
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, values, null);
            }
            if (args != null && args.Count > 0)
                throw Error($"Passed unnecessary parameters when injecting into type '{Pretty(target.GetType())}'. Extra parameters: {string.Join(", ", args.Select(a => Pretty(a.Type)))}");
        }

        private object Value(Type type, List<TypeValuePair> args, bool optional, out bool found)
        {
            if (args != null)
            {
                int index = args.FindIndex(a => type.IsAssignableFrom(a.Type));
                if (index >= 0)
                {
                    var value = args[index].Value;
                    args.RemoveAt(index);
                    found = true;
                    return value;
                }
            }
            return ResolveType(type, optional, out found);
        }

        private static bool IsOptional(ParameterInfo parameter) => parameter.GetCustomAttribute<InjectAttribute>()?.Optional == true;

        private static object Default(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

        private static TypeInfo GetTypeInfo(Type type)
        {
            lock (typeInfos)
            {
                if (typeInfos.TryGetValue(type, out var info)) return info;
                info = new TypeInfo();
                var hierarchy = new List<Type>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType) hierarchy.Insert(0, t);
                foreach (var t in hierarchy)
                {
                    foreach (var field in t.GetFields(Members))
                        if (field.GetCustomAttribute<InjectAttribute>() is InjectAttribute a) info.Fields.Add((field, a.Optional));
                    foreach (var property in t.GetProperties(Members))
                        if (property.GetCustomAttribute<InjectAttribute>() is InjectAttribute a) info.Properties.Add((property, a.Optional));
                    foreach (var method in t.GetMethods(Members))
                        if (method.IsDefined(typeof(InjectAttribute), false)) info.Methods.Add(method);
                }
                typeInfos[type] = info;
                return info;
            }
        }

        /// <summary>
        /// Clones the prefab while the clone's root is kept inactive, injects every MonoBehaviour of the clone (children
        /// first; args go to the component of componentType), then activates it if the prefab itself was active.
        /// </summary>
        private Component CreateFromPrefab(Object prefab, Transform parent, Type componentType, List<TypeValuePair> args, out GameObject clone)
        {
            var source = prefab as GameObject;
            if ((object)source == null && prefab is Component sourceComponent && sourceComponent != null) source = sourceComponent.gameObject;
            if (source == null)
                throw Error($"Received null or destroyed prefab while creating '{Pretty(componentType ?? typeof(GameObject))}'");
            bool wasActive = source.activeSelf;
            if (wasActive) source.SetActive(false);
            try
            {
                clone = (parent == null ? Object.Instantiate(source) : Object.Instantiate(source, parent)) as GameObject;
            }
            finally
            {
                if (wasActive) source.SetActive(true);
            }
            Component target = null;
            if (componentType != null)
            {
                target = FindComponent(clone, componentType);
                if (target == null)
                {
                    Object.DestroyImmediate(clone);
                    throw Error($"Could not find component of type '{Pretty(componentType)}' in prefab '{source.name}'");
                }
            }
            foreach (var behaviour in CollectBehaviours(clone, new List<MonoBehaviour>()))
            {
                chain.Add(behaviour.GetType());
                try { InjectInto(behaviour, ReferenceEquals(behaviour, target) ? args : null); }
                finally { chain.RemoveAt(chain.Count - 1); }
            }
            if (wasActive) clone.SetActive(true);
            return target;
        }

        private static Component FindComponent(GameObject gameObject, Type type)
        {
            foreach (var component in gameObject.GetComponents<Component>())
                if (type.IsInstanceOfType(component)) return component;
            var transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                var found = FindComponent(transform.GetChild(i).gameObject, type);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>MonoBehaviours under the object (inactive too), children before their parents, as Zenject injects.</summary>
        internal static List<MonoBehaviour> CollectBehaviours(GameObject gameObject, List<MonoBehaviour> result)
        {
            // This walks the whole hierarchy. Zenject stops at an object that holds its own
            // GameObjectContext and leaves that subtree to the context; it also skips
            // missing-script entries, which this stub does not.
            var transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++) CollectBehaviours(transform.GetChild(i).gameObject, result);
            result.AddRange(gameObject.GetComponents<MonoBehaviour>());
            return result;
        }

        // ---------------- scene kernel (used by SceneContext) ----------------

        internal void BeginBuild() => injectedWhileBuilding = new HashSet<object>(ReferenceEqualityComparer.Instance);

        internal bool WasInjected(object target) => injectedWhileBuilding?.Contains(target) == true;

        /// <summary>Zenject's kernel asks for every ITickable, IInitializable and IDisposable first, then the NonLazy roots are made.</summary>
        internal void ResolveRoots()
        {
            tickables = ResolveAll<ITickable>();
            initializables = ResolveAll<IInitializable>();
            disposables = ResolveAll<IDisposable>();
            foreach (var binding in bindings.ToList())
                if (binding.NonLazy) Get(binding, null);
        }

        /// <summary>Injects the FromInstance objects nobody asked for yet, then ends the build.</summary>
        internal void EndBuild()
        {
            foreach (var binding in bindings.ToList())
                if (binding.Kind == BindKind.Instance) Get(binding, null);
            injectedWhileBuilding = null;
        }

        internal IEnumerable<GameObject> PrefabSources()
        {
            foreach (var binding in bindings)
            {
                var source = binding.Kind == BindKind.Factory ? binding.Product : binding;
                if (source.Kind != BindKind.Prefab) continue;
                if (source.Prefab is GameObject gameObject) yield return gameObject;
                else if (source.Prefab is Component component && component != null) yield return component.gameObject;
            }
        }

        internal void InitializeAll()
        {
            // Initialize runs in the order ResolveAll returned, with no execution-order
            // priorities. An exception propagates as thrown. Zenject sorts by BindExecutionOrder
            // and wraps a failure in a ZenjectException that names the type.
            if (initialized) return;
            initialized = true;
            foreach (var initializable in initializables) initializable.Initialize();
        }

        internal void TickAll()
        {
            if (!initialized || disposed) return;
            foreach (var tickable in tickables) tickable.Tick();
        }

        internal void DisposeAll()
        {
            // Disposal runs in reverse list order and keeps going after a failure, then throws
            // only the first wrapped error. Zenject rethrows as soon as one Dispose fails, so
            // later disposables are not reached.
            if (disposed) return;
            disposed = true;
            Exception first = null;
            for (int i = disposables.Count - 1; i >= 0; i--)
            {
                try { disposables[i].Dispose(); }
                catch (Exception e) { first ??= new ZenjectException($"Error occurred while disposing IDisposable with type '{Pretty(disposables[i].GetType())}'", e); }
            }
            if (first != null) throw first;
        }

        // ---------------- errors ----------------

        private ZenjectException Error(string message)
        {
            if (chain.Count == 0) return new ZenjectException(message);
            return new ZenjectException($"{message} while building object with type '{Pretty(chain[chain.Count - 1])}'. Object graph:\n"
                                        + string.Join("\n", chain.Select(Pretty)));
        }

        internal static string Pretty(Type type)
        {
            if (type == null) return "null";
            string name = type.Name;
            int tick = name.IndexOf('`');
            if (tick >= 0) name = name.Substring(0, tick);
            if (type.IsGenericType) name += "<" + string.Join(", ", type.GetGenericArguments().Select(Pretty)) + ">";
            return type.IsNested && !type.IsGenericParameter ? Pretty(type.DeclaringType) + "." + name : name;
        }
    }
}
