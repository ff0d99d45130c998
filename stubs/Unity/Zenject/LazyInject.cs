// Stand-in for Zenject.LazyInject<T> (Zenject DI framework): resolves T from the container on the first read of Value.
namespace Zenject
{
    public class LazyInject<T>
    {
        private readonly DiContainer container;
        private bool hasValue;
        private T value;

        public LazyInject(DiContainer container) { this.container = container; }

        public T Value
        {
            get
            {
                if (!hasValue)
                {
                    value = container.Resolve<T>();
                    hasValue = true;
                }
                return value;
            }
        }
    }
}
