// Stand-in for com.beltelor.LORVARELLib.Android.Bindings: C# wrappers over Java objects.
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings {
  public class Binding {
    public readonly AndroidJavaObject java;
    public Binding(AndroidJavaObject java) { this.java = java; }
  }
}

namespace com.beltelor.LORVARELLib.Android.Bindings.java.lang {
  public class Enum : Binding {
    public Enum(AndroidJavaObject java) : base(java) { }
  }

  public class EnumBuilder<A> {
    readonly AndroidJavaClass javaEnumClass;
    readonly System.Fn<AndroidJavaObject, A> create;

    public EnumBuilder(AndroidJavaClass javaEnumClass, System.Fn<AndroidJavaObject, A> create) {
      this.javaEnumClass = javaEnumClass;
      this.create = create;
    }

    public A add(string name) => create(javaEnumClass.gsjo(name));
  }

  public static class EnumBuilder {
    public static EnumBuilder<A> create<A>(string javaEnumClass, System.Fn<AndroidJavaObject, A> create) =>
      new EnumBuilder<A>(Droid.jc(javaEnumClass), create);
  }

  public class Throwable : Binding {
    public Throwable(AndroidJavaObject java) : base(java) { }
  }

  public class Integer : AndroidJavaObject {
    public Integer(int value) : base("java.lang.Integer", value) { }
  }
}

namespace com.beltelor.LORVARELLib.Android.Bindings.android.content {
  public class Context : Binding {
    public Context(AndroidJavaObject java) : base(java) { }
  }
}

namespace com.beltelor.LORVARELLib.Android.Bindings.android.app {
  public class Activity : content.Context {
    public Activity(AndroidJavaObject java) : base(java) { }
  }
}
