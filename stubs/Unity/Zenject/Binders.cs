// Stand-in for Zenject's fluent bind syntax (Zenject DI framework): Bind<T>()/BindInterfacesAndSelfTo<T>() and
// BindFactory<...>() followed by FromInstance / FromComponentInNewPrefab / FromNew, AsSingle / AsTransient, NonLazy.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class ConcreteBinderGeneric<TContract>
    {
        private readonly Binding binding;

        internal ConcreteBinderGeneric(Binding binding) { this.binding = binding; }

        public ConcreteBinderGeneric<TContract> To<TConcrete>() where TConcrete : TContract
        {
            binding.Concrete = typeof(TConcrete);
            return this;
        }

        public ConcreteBinderGeneric<TContract> FromNew()
        {
            binding.Kind = BindKind.New;
            return this;
        }

        public ConcreteBinderGeneric<TContract> FromInstance(TContract instance)
        {
            if (instance == null || (instance is Object o && o == null))
                throw new ZenjectException($"Found null instance with type '{DiContainer.Pretty(typeof(TContract))}' in FromInstance method");
            binding.Kind = BindKind.Instance;
            binding.Instance = instance;
            binding.Concrete = instance.GetType();
            return this;
        }

        public ConcreteBinderGeneric<TContract> FromComponentInNewPrefab(Object prefab)
        {
            binding.SetPrefab(prefab);
            return this;
        }

        /// <summary>
        /// AsSingle here marks only this one binding, so two bindings to the same concrete type
        /// each build their own object. Zenject instead shares one singleton per concrete type
        /// across its AsSingle bindings.
        /// </summary>
        public ConcreteBinderGeneric<TContract> AsSingle() { binding.Single = true; return this; }
        public ConcreteBinderGeneric<TContract> NonLazy() { binding.NonLazy = true; return this; }
    }

    public class FactoryToChoiceBinder<TContract>
    {
        private readonly Binding product;

        internal FactoryToChoiceBinder(Binding product) { this.product = product; }

        public FactoryToChoiceBinder<TContract> FromComponentInNewPrefab(Object prefab)
        {
            product.SetPrefab(prefab);
            return this;
        }
    }
}
