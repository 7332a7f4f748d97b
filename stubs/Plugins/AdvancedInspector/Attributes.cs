// Stand-in for the Advanced Inspector plug-in: its inspector attributes (the editor that reads them is not here).
using System;

namespace AdvancedInspector {
  public enum InspectorLevel { Basic, Advanced, Debug }
  public enum HelpType { None, Info, Warning, Error }
  public enum TextFieldType { Standard, Password, Area, Tag, File, Folder, Tags = Tag }

  /// <summary>
  /// Every attribute constructor in this stub drops its arguments, so a level, method name, help
  /// text, group name, range or flag given to one is not kept; Advanced Inspector's own attributes
  /// keep them for its inspector to read.
  /// </summary>
  public class AdvancedInspectorAttribute : Attribute {
    public AdvancedInspectorAttribute() { }
    public AdvancedInspectorAttribute(bool inspectDefaultItems) { }
  }

  public class InspectAttribute : Attribute {
    public InspectAttribute() { }
    public InspectAttribute(string methodName) { }
    public InspectAttribute(InspectorLevel level) { }
  }

  public class HelpAttribute : Attribute {
    public HelpAttribute(string methodName) { }
    public HelpAttribute(HelpType type, string message) { }
  }

  public class HelpItem {
    public readonly HelpType type;
    public readonly string message;
    public HelpItem(HelpType type, string message) { this.type = type; this.message = message; }
  }

  public class GroupAttribute : Attribute {
    public string Description { get; set; }
    public GroupAttribute(string name) { }
  }

  public class ExpandableAttribute : Attribute {
    public bool AlwaysExpanded { get; set; }
    public ExpandableAttribute() { }
    public ExpandableAttribute(bool expandable) { }
  }

  public class CollectionAttribute : Attribute { public bool AlwaysExpanded { get; set; } }

  public class DisplayAsParentAttribute : Attribute {
    public DisplayAsParentAttribute() { }
    public DisplayAsParentAttribute(bool allowMultipleEdition) { }
  }

  public class TextFieldAttribute : Attribute { public TextFieldAttribute(TextFieldType type) { } }
  public class RangeValueAttribute : Attribute { public RangeValueAttribute(float min, float max) { } }
  public class ReadOnlyAttribute : Attribute { }
  public class CreateDerivedAttribute : Attribute { }
  public class DontAllowSceneObjectAttribute : Attribute { }

  public class Description {
    public readonly string name;
    public Description(string name) { this.name = name; }
  }
}
