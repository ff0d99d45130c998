// Stand-in for Zenject's PlaceholderFactory<...> (Zenject DI framework): Create(args) makes the product the matching
// BindFactory chose (new object or component of a new prefab clone); the arguments go to inject parameters by type, in order.
using System.Collections.Generic;

namespace Zenject
{
    internal interface IPlaceholderFactory
    {
        void Attach(DiContainer container, Binding product);
    }

    public abstract class PlaceholderFactoryBase<TValue> : IPlaceholderFactory
    {
        private DiContainer container;
        private Binding product;

        void IPlaceholderFactory.Attach(DiContainer container, Binding product)
        {
            this.container = container;
            this.product = product;
        }

        protected TValue CreateInternal(List<TypeValuePair> args)
        {
            if (container == null)
                throw new ZenjectException($"Factory '{DiContainer.Pretty(GetType())}' was not made by a container (no BindFactory for it)");
            return (TValue)container.CreateProduct(product, args);
        }
    }

    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase<TValue>
    {
        public virtual TValue Create() => CreateInternal(new List<TypeValuePair>());
    }

    public class PlaceholderFactory<TParam1, TValue> : PlaceholderFactoryBase<TValue>
    {
        public virtual TValue Create(TParam1 param1) =>
            CreateInternal(new List<TypeValuePair> { new TypeValuePair(typeof(TParam1), param1) });
    }

    public class PlaceholderFactory<TParam1, TParam2, TValue> : PlaceholderFactoryBase<TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2) =>
            CreateInternal(new List<TypeValuePair> { new TypeValuePair(typeof(TParam1), param1), new TypeValuePair(typeof(TParam2), param2) });
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TValue> : PlaceholderFactoryBase<TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3) =>
            CreateInternal(new List<TypeValuePair>
            {
                new TypeValuePair(typeof(TParam1), param1), new TypeValuePair(typeof(TParam2), param2), new TypeValuePair(typeof(TParam3), param3)
            });
    }
}
