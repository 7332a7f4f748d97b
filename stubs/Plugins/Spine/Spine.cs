// Stand-in for the Spine runtime (spine-csharp, the maker's modified 3.x): skeleton data, skins, slots, attachments,
// animation state and atlases hold what is set; bones and timelines are not simulated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine {
  public class ExposedList<T> : IEnumerable<T> {
    public T[] Items = new T[0];
    public int Count;

    public void Add(T item) {
      if (Count == Items.Length) Array.Resize(ref Items, Math.Max(4, Count * 2));
      Items[Count++] = item;
    }

    public IEnumerator<T> GetEnumerator() {
      for (var i = 0; i < Count; i++) yield return Items[i];
    }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class SkeletonData {
    public readonly ExposedList<SlotData> slots = new ExposedList<SlotData>();
    public readonly ExposedList<Skin> skins = new ExposedList<Skin>();
    public readonly ExposedList<Animation> animations = new ExposedList<Animation>();
    public Skin defaultSkin;

    internal Animation findAnimation(string name) {
      foreach (var a in animations) if (a.Name == name) return a;
      return null;
    }
  }

  public class SlotData {
    public readonly int index;
    public readonly string name;
    public string attachmentName;
    public SlotData(int index, string name) { this.index = index; this.name = name; }
    public string Name => name;
  }

  public class Animation {
    public Animation(string name, float duration) { Name = name; Duration = duration; }
    public string Name { get; }
    public float Duration { get; }
  }

  public class Skin {
    readonly Dictionary<KeyValuePair<int, string>, Attachment> attachments = new Dictionary<KeyValuePair<int, string>, Attachment>();
    public readonly string name;
    public Skin(string name) { this.name = name; }

    public void AddAttachment(int slotIndex, string name, Attachment attachment) =>
      attachments[new KeyValuePair<int, string>(slotIndex, name)] = attachment;

    public Attachment GetAttachment(int slotIndex, string name) {
      Attachment a;
      return attachments.TryGetValue(new KeyValuePair<int, string>(slotIndex, name), out a) ? a : null;
    }
  }

  public class Skeleton {
    public readonly SkeletonData data;
    readonly ExposedList<Slot> slots = new ExposedList<Slot>();
    Skin skin;
    internal float r = 1, g = 1, b = 1, a = 1;

    public Skeleton(SkeletonData data) {
      this.data = data;
      foreach (var slotData in data.slots) slots.Add(new Slot(slotData, this));
    }

    public ExposedList<Slot> Slots => slots;

    public Slot FindSlot(string slotName) {
      foreach (var slot in slots) if (slot.data.name == slotName) return slot;
      return null;
    }

    /// <summary>
    /// Always attaches by the slots' setup names. spine-csharp does that only when no skin was set;
    /// otherwise it swaps in the new skin's attachments only where the old skin's were shown.
    /// </summary>
    public void SetSkin(Skin newSkin) {
      if (newSkin != null)
        foreach (var slot in slots) {
          var name = slot.data.attachmentName;
          var attachment = name == null ? null : newSkin.GetAttachment(slot.data.index, name);
          if (attachment != null) slot.Attachment = attachment;
        }
      skin = newSkin;
    }

    internal Attachment getAttachment(int slotIndex, string name) =>
      name == null ? null : skin?.GetAttachment(slotIndex, name) ?? data.defaultSkin?.GetAttachment(slotIndex, name);
  }

  public class Slot {
    public readonly SlotData data;
    public Attachment attachment;
    float r = 1, g = 1, b = 1, a = 1;
    public float u2, v2;

    internal Slot(SlotData data, Skeleton skeleton) {
      this.data = data;
      attachment = skeleton.getAttachment(data.index, data.attachmentName);
    }

    public SlotData Data => data;
    public Attachment Attachment { get { return attachment; } set { attachment = value; } }
    public float R { get { return r; } set { r = value; } }
    public float G { get { return g; } set { g = value; } }
    public float B { get { return b; } set { b = value; } }
    public float A { get { return a; } set { a = value; } }
  }

  public abstract class Attachment {
    protected Attachment(string name) { Name = name; }
    public string Name { get; }
  }

  public class RegionAttachment : Attachment {
    public RegionAttachment(string name) : base(name) { }
    public object RendererObject { get; set; }
  }

  public class MeshAttachment : Attachment {
    public MeshAttachment(string name) : base(name) { }
    public object RendererObject { get; set; }
  }

  public class AnimationStateData {
    public AnimationStateData(SkeletonData skeletonData) { SkeletonData = skeletonData; }
    public SkeletonData SkeletonData { get; }
  }

  public class TrackEntry {
    internal TrackEntry(Animation animation, bool loop) { Animation = animation; Loop = loop; }
    public Animation Animation { get; }
    public bool Loop { get; }
    public float TrackTime { get; internal set; }
    public bool IsComplete => TrackTime >= Animation.Duration;
  }

  public class AnimationState {
    readonly AnimationStateData data;
    readonly List<TrackEntry> tracks = new List<TrackEntry>();

    public AnimationState(AnimationStateData data) { this.data = data; }

    public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) {
      // An unknown animation name gives a new animation of length 0 here, whereas spine-csharp
      // throws an ArgumentException.
      var entry = new TrackEntry(data.SkeletonData.findAnimation(animationName) ?? new Animation(animationName, 0), loop);
      while (tracks.Count <= trackIndex) tracks.Add(null);
      tracks[trackIndex] = entry;
      return entry;
    }

    internal void clearTrack(int trackIndex) {
      if (trackIndex < tracks.Count) tracks[trackIndex] = null;
    }

    public TrackEntry GetCurrent(int trackIndex) => trackIndex < tracks.Count ? tracks[trackIndex] : null;

    /// <summary>
    /// Only adds delta to each track's time; the unscaled time goes unused, and unlike spine-csharp
    /// no events, mixing or queued entries happen.
    /// </summary>
    public void Update(float delta, float unscaledDelta) {
      foreach (var entry in tracks) if (entry != null) entry.TrackTime += delta;
    }

    /// <summary>
    /// Empty in this stub, so no timeline ever poses the skeleton, unlike spine-csharp.
    /// </summary>
    public void Apply(Skeleton skeleton) { }
  }

  public class AtlasPage {
    public object rendererObject;
  }

  public class AtlasRegion {
    public AtlasPage page;
    public string name;
    public int width, height;
    public float u, v, u2, v2;
  }

  public class Atlas {
    readonly List<AtlasRegion> regions;
    public Atlas(List<AtlasPage> pages, List<AtlasRegion> regions) { this.regions = regions; }

    public AtlasRegion FindRegion(string name) => regions.Find(r => r.name == name);
  }
}
