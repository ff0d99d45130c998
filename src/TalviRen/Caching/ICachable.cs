/*
 * Supplies the files that a cache sync must hold for one item.
 */
using System.Collections.Generic;

namespace TalviRen.Caching
{
    public interface ICachable
    {
        IEnumerable<CachableFile> GetFiles();
    }
}
