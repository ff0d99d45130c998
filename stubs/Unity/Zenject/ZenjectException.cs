// Stand-in for Zenject.ZenjectException (Zenject DI framework): thrown when binding, resolving or injecting fails.
using System;

namespace Zenject
{
    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
        public ZenjectException(string message, Exception inner) : base(message, inner) { }
    }
}
