// Stand-in for Unity's Android Java bridge: there is no Android here, so every call answers as a device without the Java class would.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine {
  public class AndroidJavaObject : IDisposable {
    public AndroidJavaObject(string className, params object[] args) { }

    public void Call(string methodName, params object[] args) { }
    public T Call<T>(string methodName, params object[] args) => default(T);
    public void CallStatic(string methodName, params object[] args) { }
    public T CallStatic<T>(string methodName, params object[] args) => default(T);
    public T Get<T>(string fieldName) => default(T);
    public void Dispose() { }
  }

  public class AndroidJavaClass : AndroidJavaObject {
    public AndroidJavaClass(string className) : base(className) { }
  }

  public class AndroidJavaProxy {
    public readonly AndroidJavaClass javaInterface;

    public AndroidJavaProxy(string javaInterface) : this(new AndroidJavaClass(javaInterface)) { }
    public AndroidJavaProxy(AndroidJavaClass javaInterface) { this.javaInterface = javaInterface; }

    public virtual AndroidJavaObject Invoke(string methodName, object[] args) {
      args = args ?? new object[0];
      var method = GetType()
        .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
      if (method == null) {
        Debug.LogError($"No such proxy method: {GetType()}.{methodName}");
        return null;
      }
      try { return method.Invoke(this, args) as AndroidJavaObject; }
      catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
    }
  }
}
