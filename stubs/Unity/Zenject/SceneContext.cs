// Stand-in for Zenject.SceneContext (Zenject DI framework): Run() makes the container, runs the installers, makes the
// NonLazy roots and injects every MonoBehaviour that was in the scene (inactive ones too) except prefab sources;
// then, as Zenject's scene kernel, calls IInitializable.Initialize on its Start, ITickable.Tick on each Update and
// IDisposable.Dispose (reverse order) on its OnDestroy.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public class SceneContext : MonoBehaviour
    {
        public List<MonoInstaller> Installers = new List<MonoInstaller>();

        /// <summary>Objects (with their children) that the scene injection skips, e.g. a holder of prefab sources.
        /// Prefabs given to FromComponentInNewPrefab bindings are skipped anyway.</summary>
        public List<GameObject> Excluded = new List<GameObject>();

        public DiContainer Container { get; private set; }

        public bool HasResolved { get; private set; }

        public void Run()
        {
            if (Container != null) throw new ZenjectException("SceneContext.Run was called twice");
            // Zenject gathers the scene's MonoBehaviours before installing; objects made during the build are injected on creation.
            var sceneBehaviours = new List<MonoBehaviour>();
            foreach (var root in EngineLoop.Roots.ToList())
                if (root != null) DiContainer.CollectBehaviours(root, sceneBehaviours);

            Container = new DiContainer();
            Container.BeginBuild();
            Container.Bind<DiContainer>().FromInstance(Container);
            Container.Bind<SceneContext>().FromInstance(this);
            foreach (var installer in Installers)
            {
                if (installer == null) throw new ZenjectException("Found null installer in SceneContext");
                Container.Inject(installer);
                installer.InstallBindings();
            }
            Container.ResolveRoots();

            var skipped = new HashSet<GameObject>(Container.PrefabSources().Concat(Excluded.Where(e => e != null)), ReferenceEqualityComparer.Instance);
            foreach (var behaviour in sceneBehaviours)
            {
                if (behaviour == null || Container.WasInjected(behaviour) || IsUnder(behaviour.transform, skipped)) continue;
                Container.Inject(behaviour);
            }
            Container.EndBuild();
            HasResolved = true;
        }

        private static bool IsUnder(Transform transform, HashSet<GameObject> roots)
        {
            for (var t = transform; t != null; t = t.parent)
                if (roots.Contains(t.gameObject)) return true;
            return false;
        }

        private void Start() => Container?.InitializeAll();

        private void Update() => Container?.TickAll();

        private void OnDestroy() => Container?.DisposeAll();
    }
}
