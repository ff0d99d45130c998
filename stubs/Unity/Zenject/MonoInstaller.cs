// Stand-in for Zenject.MonoInstaller (Zenject DI framework): a scene component whose InstallBindings adds bindings to Container.
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour
    {
        [Inject]
        protected DiContainer Container { get; set; }

        public virtual void InstallBindings() { throw new System.NotImplementedException(); }
    }
}
