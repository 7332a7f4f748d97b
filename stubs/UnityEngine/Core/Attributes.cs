// Stand-in for the Unity attributes the scripts are marked with; the editor that reads them is not here.
using System;

namespace UnityEngine {
  [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
  [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
  [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class RequireComponent : Attribute {
    public Type m_Type0, m_Type1;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CreateAssetMenuAttribute : Attribute {
    public string menuName { get; set; }
  }

  public abstract class PropertyAttribute : Attribute { }
  /// <summary>
  /// These attributes drop their arguments in this stub, while Unity keeps them in the header,
  /// tooltip, min and max fields.
  /// </summary>
  public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
  public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
  public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } }
  public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
}

namespace UnityEngine.Serialization {
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
  public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
