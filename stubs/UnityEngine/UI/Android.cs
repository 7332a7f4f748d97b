// Stand-in for Unity's Android Java bridge: there is no Android here, so every call answers as a device without the Java class would, unless a test plays the device.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine {
  public class AndroidJavaObject : IDisposable {
    /// <summary>A test playing a device that has the Java classes answers each call (object, method or field, args).</summary>
    public static Func<AndroidJavaObject, string, object[], object> device;

    public readonly string className;
    public readonly object[] args;

    public AndroidJavaObject(string className, params object[] args) {
      this.className = className;
      this.args = args;
    }

    public void Call(string methodName, params object[] args) => answer<object>(methodName, args);
    public T Call<T>(string methodName, params object[] args) => answer<T>(methodName, args);
    public void CallStatic(string methodName, params object[] args) => answer<object>(methodName, args);
    public T CallStatic<T>(string methodName, params object[] args) => answer<T>(methodName, args);
    public T GetStatic<T>(string fieldName) => answer<T>(fieldName, new object[0]);
    public void Dispose() { }

    T answer<T>(string name, object[] args) {
      var result = device?.Invoke(this, name, args);
      return result is T ? (T) result : default(T);
    }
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
