// Stand-in for com.beltelor.LORVARELLib.Components.DebugConsole: the debug console's commands (there is no console window here).
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELLib.Components.DebugConsole {
  public delegate Option<A> HasObjFn<A>();

  public class DConsole {
    public static readonly DConsole instance = new DConsole();
    public static readonly bool[] bools = { false, true };

    public event Act<DConsole> onShow;
    readonly Dictionary<string, Fn<object>> commands = new Dictionary<string, Fn<object>>();

    public DConsoleRegistrar registrarFor(string prefix) => new DConsoleRegistrar(this, prefix);

    /// <summary>Opens the console: the command list is built anew by the onShow handlers.</summary>
    public void show() {
      commands.Clear();
      onShow?.Invoke(this);
    }

    public Option<object> run(string prefix, string name) => commands.get($"{prefix}/{name}").map(f => f());

    internal ISubscription add(string prefix, string name, Fn<object> run) {
      var key = $"{prefix}/{name}";
      commands[key] = run;
      return new Subscription(() => commands.Remove(key));
    }
  }

  public class DConsoleRegistrar {
    readonly DConsole console;
    readonly string prefix;

    public DConsoleRegistrar(DConsole console, string prefix) {
      this.console = console;
      this.prefix = prefix;
    }

    public ISubscription register<A>(string name, Fn<A> run) => console.add(prefix, name, () => run());
    public ISubscription register(string name, Action run) => register(name, () => { run(); return F.unit; });
    public ISubscription register<O, A>(string name, HasObjFn<O> objOpt, Fn<O, A> run) =>
      register(name, () => objOpt().map(run));
    public ISubscription register<O>(string name, HasObjFn<O> objOpt, Act<O> run) =>
      register(name, objOpt, o => { run(o); return F.unit; });

    public ISubscription registerToggle(string name, Ref<bool> r) => ImmutableList.Create(
      register($"{name}?", () => r.value),
      register($"toggle {name}", () => r.value = !r.value)
    ).asSubscription();

    public ISubscription registerNumeric<A>(string name, Ref<A> r, Numeric<A> numeric, ImmutableList<A> steps) =>
      steps.SelectMany(step => new[] {
        register($"{name}={step}", () => r.value = step),
        register($"{name}+={step}", () => r.value = numeric.add(r.value, step)),
        register($"{name}-={step}", () => r.value = numeric.subtract(r.value, step))
      }).Concat(register($"{name}?", () => r.value)).asSubscription();

    public ISubscription registerNumericOpt<A>(
      string name, Ref<Option<A>> r, A valueIfNone, Numeric<A> numeric, ImmutableList<A> steps
    ) => registerNumeric(name, new LambdaRef<A>(() => r.value.getOrElse(valueIfNone), a => r.value = F.some(a)), numeric, steps)
      .join(register($"{name}=None", () => r.value = Option<A>.None));

    class LambdaRef<A> : Ref<A> {
      readonly Fn<A> read;
      readonly Act<A> write;
      public LambdaRef(Fn<A> read, Act<A> write) { this.read = read; this.write = write; }
      public A value { get { return read(); } set { write(value); } }
    }
  }
}
