/*
 * Defines the game's controller input as an InControl action set. It has twelve public button
 * actions, four stick directions kept private, and two axes built from those directions. The
 * constructor only creates and names the actions. createWithDefaultBindings then attaches the
 * default gamepad and keyboard bindings, so code that needs working input builds the set through
 * it.
 */
using InControl;

namespace com.beltelor.ObroVia.Components.Controller {
  public class PlayerActions : PlayerActionSet {
    public readonly PlayerAction
      a, b, x, y, zeroKey, downKey, left, right, up, down, leftTrigger, rightTrigger;
    /// <summary>
    /// Private, so callers read the stick only through the horizontal and vertical axes.
    /// </summary>
    readonly PlayerAction stickLeft, stickRight, stickDown, stickUp;
    public readonly PlayerOneAxisAction horizontal, vertical;

    /// <summary>
    /// Private: actions created here have no bindings until createWithDefaultBindings adds them.
    /// </summary>
    PlayerActions() {
      a = CreatePlayerAction("A");
      b = CreatePlayerAction("B");
      x = CreatePlayerAction("X");
      y = CreatePlayerAction("Y");
      zeroKey = CreatePlayerAction("0 Key");
      downKey = CreatePlayerAction("Down Key");
      left = CreatePlayerAction("Left");
      right = CreatePlayerAction("Right");
      up = CreatePlayerAction("Up");
      down = CreatePlayerAction("Down");
      leftTrigger = CreatePlayerAction("Left Trigger");
      rightTrigger = CreatePlayerAction("Right Trigger");
      stickLeft = CreatePlayerAction("Stick Left");
      stickRight = CreatePlayerAction("Stick Right");
      stickDown = CreatePlayerAction("Stick Down");
      stickUp = CreatePlayerAction("Stick Up");
      // The negative action comes first: stick left pushes horizontal below zero and stick right
      // above it, and likewise down and up for vertical.
      horizontal = CreateOneAxisPlayerAction(stickLeft, stickRight);
      vertical = CreateOneAxisPlayerAction(stickDown, stickUp);
    }

    public static PlayerActions createWithDefaultBindings() {
      var p = new PlayerActions();
      p.a.AddDefaultBinding(InputControlType.Action1);
      p.b.AddDefaultBinding(InputControlType.Action2);
      p.x.AddDefaultBinding(InputControlType.Action3);
      p.y.AddDefaultBinding(InputControlType.Action4);
      // These two are keyboard keys, the number-pad zero and the down arrow, rather than
      // controller buttons.
      p.zeroKey.AddDefaultBinding(Key.Pad0);
      p.downKey.AddDefaultBinding(Key.DownArrow);
      p.left.AddDefaultBinding(InputControlType.DPadLeft);
      p.right.AddDefaultBinding(InputControlType.DPadRight);
      p.up.AddDefaultBinding(InputControlType.DPadUp);
      p.down.AddDefaultBinding(InputControlType.DPadDown);
      p.leftTrigger.AddDefaultBinding(InputControlType.LeftTrigger);
      p.rightTrigger.AddDefaultBinding(InputControlType.RightTrigger);
      p.stickLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
      p.stickRight.AddDefaultBinding(InputControlType.LeftStickRight);
      p.stickDown.AddDefaultBinding(InputControlType.LeftStickDown);
      p.stickUp.AddDefaultBinding(InputControlType.LeftStickUp);
      return p;
    }
  }
}
