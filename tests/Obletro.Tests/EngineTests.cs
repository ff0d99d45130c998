using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obletro.Library;
using Obletro.Tests.Support;
using TalviRen.Caching;
using TMPro;
using UnityEngine;
using Xunit;

namespace Obletro.Tests
{
    /// <summary>The engine and container rules that every job rests on.</summary>
    [Collection("Engine")]
    public class EngineTests
    {
        class Holder : MonoBehaviour
        {
            [SerializeField] public Transform inside;
            [SerializeField] public GameObject outside;
            public int starts, updates;
            public Holder other;

            void Start()
            {
                starts++;
                if (other != null)
                    other.gameObject.SetActive(false);
            }

            void Update() => updates++;
        }

        [Fact]
        public void ClonedReferencesPointIntoTheClone()
        {
            using var app = new App(loadScene: false);
            var prefab = new GameObject("Prefab");
            var holder = prefab.AddComponent<Holder>();
            holder.inside = new GameObject("Child").transform;
            holder.inside.SetParent(prefab.transform);
            holder.outside = new GameObject("Elsewhere");

            var clone = Object.Instantiate(holder);

            Assert.NotSame(holder, clone);
            Assert.Same(clone.transform.GetChild(0), clone.inside);
            Assert.Same(holder.outside, clone.outside);
        }

        [Fact]
        public void DestroyTakesEffectAtFrameEndAndThenComparesEqualToNull()
        {
            using var app = new App(loadScene: false);
            var go = new GameObject("Doomed");

            Object.Destroy(go);
            Assert.True(go != null);
            EngineLoop.RunFrame();

            Assert.True(go == null);
        }

        [Fact]
        public void StartRunsBeforeTheFirstUpdateAndADeactivatedObjectIsNotUpdated()
        {
            using var app = new App(loadScene: false);
            var first = new GameObject("First").AddComponent<Holder>();
            var second = new GameObject("Second").AddComponent<Holder>();
            first.other = second;

            EngineLoop.RunFrame();
            EngineLoop.RunFrame();

            Assert.Equal((1, 2), (first.starts, first.updates));
            Assert.Equal(0, second.updates);
        }

        [Fact]
        public void WaitUntilAndWaitForSecondsResumeWhenDue()
        {
            using var app = new App(loadScene: false);
            EngineLoop.FixedDeltaTime = 0.1f;
            var flag = false;
            var steps = 0;
            IEnumerator Routine()
            {
                yield return new WaitUntil(() => flag);
                steps++;
                yield return new WaitForSeconds(0.5f);
                steps++;
            }
            new GameObject("Runner").AddComponent<Holder>().StartCoroutine(Routine());

            EngineLoop.RunFrame();
            Assert.Equal(0, steps);
            flag = true;
            EngineLoop.RunFrame();
            Assert.Equal(1, steps);
            for (var i = 0; i < 3; i++)
                EngineLoop.RunFrame();
            Assert.Equal(1, steps);
            for (var i = 0; i < 3; i++)
                EngineLoop.RunFrame();
            Assert.Equal(2, steps);
        }

        [Fact]
        public void AwaitResumesOnTheMainThread()
        {
            using var app = new App(loadScene: false);
            var main = Thread.CurrentThread.ManagedThreadId;
            int resumedOn = 0;
            async Task Work()
            {
                await Task.Run(() => Thread.Sleep(10));
                resumedOn = Thread.CurrentThread.ManagedThreadId;
            }
            Work().WrapErrors();

            Assert.True(app.RunUntil(() => resumedOn != 0));
            Assert.Equal(main, resumedOn);
        }

        [Fact]
        public void FactoryArgumentsReachInjectByTypeInOrderAndNonLazySinglesAreMadeOnce()
        {
            using var app = new App();
            var container = app.Scene.Context.Container;

            var popup = container.Resolve<ConfirmPopup.Factory>().Create("Titel", "Tekst", null);

            var texts = popup.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
            Assert.Equal(new[] { "Titel", "Tekst" }, texts);
            var caches = EngineLoop.Roots.Where(r => r != app.Scene.Prefabs).SelectMany(r => r.GetComponentsInChildren<CacheManager>(true)).ToArray();
            Assert.Same(container.Resolve<CacheManager>(), Assert.Single(caches));
        }
    }
}
