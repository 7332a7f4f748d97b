/*
 * Runs the game without a Unity player and drives it from console lines. boot loads the Loader
 * scene and plays three seconds; the loop then splits each line into words and passes them to
 * command. Commands act the way a player would: pointer events sent straight to one found object,
 * keys through the Input class, buttons on an attached InControl pad. Each is followed by run,
 * which steps EngineLoop until enough unscaled game time has passed. After each frame, report
 * compares the screen and the last opened URL against shown and opened and prints what changed.
 * buttons decides what counts as clickable, and find, the numbered list and the loader's gate list
 * all rely on it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: stands in for the Unity player. Makes the first scene, runs the frame loop and takes typed commands,
/// so a person can act as a player would. Prints the log, each URL opened and every change of what is on screen.
/// </summary>
public static class Program {
  /// <summary>
  /// Printed once at start and again for any unknown command.
  /// </summary>
  const string help =
    "commands: screen | buttons | press <name|#n> | hold <name|#n> <seconds> | type <name|#n> <text> | key <KeyCode> | pad <control> [seconds] | touch <object> | wait <seconds> | frames <n> | quit";

  /// <summary>
  /// Last values printed. shown starts empty, so the first screen with a name gets printed.
  /// </summary>
  static string shown = "", opened;
  /// <summary>
  /// A single virtual pad reused by every pad command.
  /// </summary>
  static readonly InControl.InputDevice pad = new InControl.InputDevice("pad");

  public static void Main(string[] args) {
    EngineLoop.rethrow = false;
    if (args.Contains("--debug")) Log.defaultLogger.level = Log.Level.DEBUG;
    if (args.Contains("--ios")) Application.platform = RuntimePlatform.IPhonePlayer;
    Scenes.pony = args.Contains("--pony");
    boot();
    Console.WriteLine(help);
    while (true) {
      Console.Write("> ");
      var line = Console.ReadLine();
      // ReadLine gives null at end of input (a piped file, or end-of-file typed at the console),
      // which ends the program like quit.
      if (line == null) break;
      // Words are split on spaces, so an object name with a space in it cannot be given; type
      // joins the words after the name back with single spaces.
      var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      if (words.Length == 0) continue;
      if (words[0] == "quit") break;
      // An ArgumentException prints only its message. That covers find's and touch's errors and an
      // unknown key or pad control given to Enum.Parse. Other exceptions, such as a
      // FormatException from "wait abc", print in full.
      try { command(words); }
      catch (ArgumentException e) { Console.WriteLine($"! {e.Message}"); }
      catch (Exception e) { Console.WriteLine($"! {e}"); }
    }
  }

  static void boot() {
    // Made DontDestroyOnLoad so that bodies keep moving across scene loads.
    UnityEngine.Object.DontDestroyOnLoad(new GameObject("physics").AddComponent<Motion>());
    Scenes.register();
    SceneManager.LoadScene("Loader");
    // Three seconds of frames, enough for the loader to bring up its first screen.
    run(3);
  }

  static void command(string[] words) {
    // With no argument, find gets "" and reports that there is no such button.
    var arg = words.Length > 1 ? words[1] : "";
    switch (words[0]) {
      case "screen":
        Console.WriteLine(onScreen());
        foreach (var t in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
          if (!string.IsNullOrEmpty(t.text) && t.text != t.name) Console.WriteLine($"  {path(t.gameObject)}: {t.text}");
        // Lists, for each valid skeleton, the names of the slots that currently show an
        // attachment.
        foreach (var s in UnityEngine.Object.FindObjectsOfType<Spine.Unity.SkeletonAnimation>().Where(s => s.valid)) {
          var worn = s.skeleton.Slots.Where(slot => slot.Attachment != null).Select(slot => slot.Data.Name);
          Console.WriteLine($"  {path(s.gameObject)} wears: {string.Join(", ", worn)}");
        }
        foreach (var b in UnityEngine.Object.FindObjectsOfType<game_general.Utils.Behaviours.BlockBar>()) {
          // GetComponentsInChildren includes the bar's own Image, if it has one, alongside its
          // blocks.
          var blocks = b.GetComponentsInChildren<UnityEngine.UI.Image>().Select(block => block.sprite.name);
          Console.WriteLine($"  {path(b.gameObject)} blocks: {string.Join(" ", blocks)}");
        }
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Assets.Code.Screens.Bindings.ToggleBinding>())
          Console.WriteLine($"  {path(t.gameObject)}: {(t.whenEnabled.activeSelf ? "on" : "off")}");
        foreach (var c in UnityEngine.Object.FindObjectsOfType<com.beltelor.ObroVia.Components.MouseCursor.ControllerMouseCursor>())
          Console.WriteLine($"  cursor at {c.transform.position}");
        break;
      case "buttons": {
        var i = 0;
        // Numbered from 1 in the order buttons gives, matching find's #n form.
        foreach (var b in buttons()) Console.WriteLine($"  #{++i} {path(b)}{label(b)}");
        break;
      }
      case "press": press(arg); break;
      case "hold": {
        var target = find(arg);
        send(target, ExecuteEvents.pointerDownHandler);
        // InvariantCulture makes "0.5" parse the same under any locale; held for 1 second if no
        // time is given.
        run(words.Length > 2 ? float.Parse(words[2], CultureInfo.InvariantCulture) : 1);
        send(target, ExecuteEvents.pointerUpHandler);
        run(0.5f);
        break;
      }
      case "type": {
        var field = find(arg).GetComponent<UnityEngine.UI.InputField>() ?? throw new ArgumentException($"'{arg}' is no input field");
        // Appends to the field's existing text rather than replacing it, and runs no frames.
        field.text += string.Join(" ", words.Skip(2));
        break;
      }
      case "key": {
        // Case-insensitive, so "key escape" gives KeyCode.Escape; the key is held for 0.1 seconds,
        // then one second is played.
        var key = (KeyCode) Enum.Parse(typeof(KeyCode), arg, true);
        Input.press(key);
        run(0.1f);
        Input.release(key);
        run(1);
        break;
      }
      case "pad": {
        InControl.InputManager.AttachDevice(pad);
        var control = (InControl.InputControlType) Enum.Parse(typeof(InControl.InputControlType), arg, true);
        pad.press(control);
        // The control is held for 0.1 seconds unless a time is given.
        run(words.Length > 2 ? float.Parse(words[2], CultureInfo.InvariantCulture) : 0.1f);
        pad.release(control);
        run(1);
        break;
      }
      case "touch": touch(arg); run(1); break;
      case "wait": run(float.Parse(arg, CultureInfo.InvariantCulture)); break;
      // Counts frames rather than time and reports after each one.
      case "frames": for (var i = int.Parse(arg); i > 0; i--) { EngineLoop.frame(); report(); } break;
      default: Console.WriteLine(help); break;
    }
  }

  /// <summary>
  /// Runs the frame loop for a while of game time, printing what changes on screen. While a request is on the network,
  /// frames take their real time, as the player's would, so the game's waits for answers are real ones.
  /// </summary>
  static void run(float seconds) {
    // Measured in unscaled time, so a paused game with timeScale 0 still ends the wait.
    var end = Time.unscaledTime + seconds;
    while (Time.unscaledTime < end) {
      // About 16.7 ms of real time per frame while any request is in flight.
      if (WWW.inFlight > 0) Thread.Sleep(TimeSpan.FromSeconds(1f / 60));
      EngineLoop.frame();
      report();
    }
  }

  static void report() {
    var now = onScreen();
    // An empty screen is not printed but is still stored, so coming back to the previous screen
    // prints it again.
    if (now != shown && now.Length > 0) Console.WriteLine($"[screen] {now}");
    shown = now;
    // The assignment inside the string updates opened as it prints.
    if (Application.lastOpenedUrl != opened) Console.WriteLine($"[url] {opened = Application.lastOpenedUrl}");
  }

  /// <summary>The game's current screen, or while there is none the loader's gates that can be clicked.</summary>
  static string onScreen() => com.beltelor.ObroVia.LORVARELSettings.currentScreen.fold(
    () => string.Join(", ", buttons().Where(b => b.transform.root.name == "canvas")
      .Select(b => b.transform.parent.name).Distinct().OrderBy(n => n)),
    screen => screen
  );

  /// <summary>
  /// Any behaviour that takes a click or pointer-down, or an input field, marks its object;
  /// Distinct removes objects that carry several such behaviours.
  /// </summary>
  static IEnumerable<GameObject> buttons() =>
    UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
      .Where(b => b is IPointerClickHandler || b is IPointerDownHandler || b is UnityEngine.UI.InputField)
      .Select(b => b.gameObject).Distinct();

  static string label(GameObject button) {
    var text = button.GetComponentInChildren<UnityEngine.UI.Text>();
    // Text equal to its object's name is not shown as a label.
    return text && text.text != text.name ? $" '{text.text}'" : "";
  }

  static string path(GameObject go) {
    var names = new List<string>();
    // Builds the path from the root down, for example canvas/menu/play.
    for (var t = go.transform; t != null; t = t.parent) names.Insert(0, t.name);
    return string.Join("/", names);
  }

  /// <summary>
  /// "#n" picks the n-th of buttons. An index out of range gives null and falls through to matching
  /// by name, while "#x" throws a FormatException. A name matches a full path or its last segments,
  /// so "play" finds canvas/menu/play; the first match wins.
  /// </summary>
  static GameObject find(string name) =>
    (name.StartsWith("#") ? buttons().ElementAtOrDefault(int.Parse(name.Substring(1)) - 1) : null)
    ?? buttons().FirstOrDefault(b => path(b) == name || path(b).EndsWith("/" + name))
    ?? throw new ArgumentException($"no button '{name}' on screen; try 'buttons'");

  /// <summary>The physics engine's part: the player's car reaches a level object (a finish line, a coin), so both get the contact.</summary>
  static void touch(string name) {
    var car = UnityEngine.Object.FindObjectOfType<Assets.Code.BaseCar>() ?? throw new ArgumentException("no car is playing");
    var body = car.body.GetComponent<Collider2D>();
    var other = (GameObject.Find(name) ?? throw new ArgumentException($"no object '{name}'")).GetComponent<Collider2D>();
    // Each side gets OnTriggerEnter2D with the other's collider, as the physics engine would call
    // both.
    EngineLoop.send(body.gameObject, "OnTriggerEnter2D", other);
    EngineLoop.send(other.gameObject, "OnTriggerEnter2D", body);
  }

  static void press(string name) {
    click(find(name));
    run(1);
  }

  static void click(GameObject target) {
    // Down, up, then click, in the order of a real tap, each with a fresh PointerEventData.
    send(target, ExecuteEvents.pointerDownHandler);
    send(target, ExecuteEvents.pointerUpHandler);
    send(target, ExecuteEvents.pointerClickHandler);
  }

  /// <summary>
  /// ExecuteEvents.Execute calls handlers on the target object only, not on its parents.
  /// </summary>
  static void send<T>(GameObject target, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler =>
    ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), handler);

  /// <summary>The physics engine's part: each fixed step moves the bodies by their velocities (nothing collides).</summary>
  class Motion : MonoBehaviour {
    /// <summary>
    /// Only dynamic bodies move, by velocity × fixedDeltaTime: (2, 0) at a step of 0.02 moves 0.04
    /// along x. Velocity itself is never changed here.
    /// </summary>
    void FixedUpdate() {
      foreach (var body in FindObjectsOfType<Rigidbody2D>())
        if (body.bodyType == RigidbodyType2D.Dynamic)
          body.transform.position += (Vector3) (body.velocity * Time.fixedDeltaTime);
    }
  }
}
