// Stand-in for UnityEngine.Resources (Unity engine): there are no built-in assets, so Load finds nothing.
using System;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => null;
        public static Object Load(string path, Type systemTypeInstance) => null;
        public static T Load<T>(string path) where T : Object => null;
    }
}
