// Stand-in for Zenject's IInitializable and ITickable (Zenject DI framework): the scene kernel calls Initialize once
// on the first frame and Tick every frame for objects bound to these interfaces (IDisposable ones are disposed at the end).
namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }

    public interface ITickable
    {
        void Tick();
    }
}
