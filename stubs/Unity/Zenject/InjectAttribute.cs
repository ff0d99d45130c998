// Stand-in for Zenject.InjectAttribute (Zenject DI framework): marks constructors, fields, properties and methods to inject.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
        /// <summary>When true a missing binding leaves the member as it is instead of failing.</summary>
        public bool Optional { get; set; }
    }
}
