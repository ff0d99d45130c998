/*
 * Wraps one CachableFile as an ICachable; each GetFiles call returns a new one-element array
 * holding that same file.
 */
using System.Collections.Generic;

using UnityEngine;

namespace TalviRen.Caching
{
    public class SimpleCachable : ICachable
    {
        private CachableFile file;

        public SimpleCachable(CachableFile file)
        {
            this.file = file;
        }

        public IEnumerable<CachableFile> GetFiles()
        {
            return new CachableFile[] { file };
        }
    }
}
