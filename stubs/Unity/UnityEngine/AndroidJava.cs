// Stand-in for UnityEngine.AndroidJavaObject, AndroidJavaClass and AndroidJavaProxy (Unity engine,
// Android JNI bridge): off Android there is no Java VM, so creating a Java object or class throws,
// as it does in a non-Android Unity player. AndroidJavaProxy is a plain class and can be created.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal static Exception NoJavaVm(string what) =>
            new Exception("JNI: " + what + " is not available: there is no Java VM (not running on Android)");

        public AndroidJavaObject(string className, params object[] args) { throw NoJavaVm("AndroidJavaObject '" + className + "'"); }
        internal AndroidJavaObject() { }

        public void Call(string methodName, params object[] args) => throw NoJavaVm(methodName);
        public T Call<T>(string methodName, params object[] args) => throw NoJavaVm(methodName);
        public void CallStatic(string methodName, params object[] args) => throw NoJavaVm(methodName);
        public T CallStatic<T>(string methodName, params object[] args) => throw NoJavaVm(methodName);
        public T Get<T>(string fieldName) => throw NoJavaVm(fieldName);
        public void Set<T>(string fieldName, T val) => throw NoJavaVm(fieldName);
        public T GetStatic<T>(string fieldName) => throw NoJavaVm(fieldName);
        public void SetStatic<T>(string fieldName, T val) => throw NoJavaVm(fieldName);
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw NoJavaVm("AndroidJavaClass '" + className + "'"); }
    }

    public class AndroidJavaProxy
    {
        private readonly string javaInterfaceName;

        public AndroidJavaProxy(string javaInterface) { javaInterfaceName = javaInterface; }
    }
}
