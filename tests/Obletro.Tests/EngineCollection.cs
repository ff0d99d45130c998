using Xunit;

namespace Obletro.Tests
{
    /// <summary>The engine stand-in has one main thread and one scene: its tests run one at a time.</summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }
}
