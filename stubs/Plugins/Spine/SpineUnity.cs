// Stand-in for the spine-unity runtime (the maker's modified 3.x): assets and skeleton components hold what is set and
// run the animation state each frame; no mesh is drawn unless a GenerateMeshOverride takes the instruction.
using System;
using System.Collections.Generic;
using Spine.Unity.MeshGeneration;
using UnityEngine;

namespace Spine.Unity {
  public class SpineAnimation : PropertyAttribute { }
  public class SpineSlot : PropertyAttribute { }
  public class SpineAtlasRegion : PropertyAttribute { }

  public interface ISkeletonAnimation { }
  public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);

  public class SkeletonDataAsset : ScriptableObject {
    /// <summary>
    /// No default mix or mix durations are set on the state data in this stub; spine-unity fills
    /// both in from the asset when it builds the state data.
    /// </summary>
    public SkeletonData skeletonData;
    AnimationStateData stateData;

    public AnimationStateData GetAnimationStateData() => stateData ?? (stateData = new AnimationStateData(skeletonData));
  }

  public class AtlasAsset : ScriptableObject {
    public Atlas atlas;

    public Atlas GetAtlas() => atlas;

    public Mesh GenerateMesh(string name, Mesh mesh, out Material material) {
      var region = atlas?.FindRegion(name);
      material = null;
      if (region == null) return null;
      if (mesh == null) mesh = new Mesh { name = name };
      float w = region.width * 0.005f, h = region.height * 0.005f;
      mesh.vertices = new[] { new Vector3(-w, -h), new Vector3(-w, h), new Vector3(w, h), new Vector3(w, -h) };
      mesh.uv = new[] { new Vector2(region.u, region.v2), new Vector2(region.u, region.v), new Vector2(region.u2, region.v), new Vector2(region.u2, region.v2) };
      mesh.triangles = new[] { 0, 1, 2, 2, 3, 0 };
      material = region.page?.rendererObject as Material;
      return mesh;
    }
  }

  [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
  public class SkeletonRenderer : MonoBehaviour {
    public delegate void InstructionDelegate(SmartMesh.Instruction instruction);

    public class SmartMesh {
      public class Instruction {
        public int vertexCount;
        public readonly List<Attachment> attachments = new List<Attachment>();
        public readonly List<SubmeshInstruction> submeshInstructions = new List<SubmeshInstruction>();
      }
    }

    public SkeletonDataAsset skeletonDataAsset;
    [NonSerialized] public bool valid;
    [NonSerialized] public Skeleton skeleton;
    public event InstructionDelegate GenerateMeshOverride;

    public Skeleton Skeleton {
      get {
        Initialize(false);
        return skeleton;
      }
    }

    public virtual void Awake() => Initialize(false);

    public virtual void Initialize(bool overwrite) {
      if (valid && !overwrite) return;
      valid = false;
      skeleton = null;
      if (skeletonDataAsset == null || skeletonDataAsset.skeletonData == null) return;
      skeleton = new Skeleton(skeletonDataAsset.skeletonData);
      valid = true;
    }

    public virtual void LateUpdate() {
      if (!valid || GenerateMeshOverride == null) return;
      var instruction = new SmartMesh.Instruction();
      foreach (var slot in skeleton.Slots) {
        var attachment = slot.attachment;
        if (attachment == null) continue;
        instruction.attachments.Add(attachment);
        // Every attachment counts as four vertices in this stub, mesh attachments included, while
        // spine-unity counts a mesh attachment's own vertices.
        instruction.vertexCount += 4;
        var region = ((attachment as RegionAttachment)?.RendererObject ?? (attachment as MeshAttachment)?.RendererObject) as AtlasRegion;
        var material = region?.page?.rendererObject as Material;
        var submeshes = instruction.submeshInstructions;
        if (submeshes.Count == 0 || submeshes[submeshes.Count - 1].material != material)
          submeshes.Add(new SubmeshInstruction { material = material });
      }
      GenerateMeshOverride(instruction);
    }
  }

  public class SkeletonAnimation : SkeletonRenderer, ISkeletonAnimation {
    [NonSerialized] public AnimationState state;
    public float timeScale = 1;
    public bool loop;
    [SerializeField, SpineAnimation] string _animationName;
    public event UpdateBonesDelegate UpdateLocal, UpdateComplete;

    public string AnimationName {
      get {
        if (!valid) return _animationName;
        var entry = state.GetCurrent(0);
        return entry == null ? null : entry.Animation.Name;
      }
      set {
        if (_animationName == value) return;
        _animationName = value;
        if (!valid) return;
        if (string.IsNullOrEmpty(value)) state.clearTrack(0);
        else state.SetAnimation(0, value, loop);
      }
    }

    public override void Initialize(bool overwrite) {
      if (valid && !overwrite) return;
      base.Initialize(overwrite);
      if (!valid) return;
      state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
      if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, loop);
    }

    public virtual void Update() {
      Initialize(false);
      if (!valid) return;
      state.Update(Time.deltaTime * timeScale, Time.deltaTime);
      state.Apply(skeleton);
      // Unlike spine-unity, this stub neither updates the skeleton's world transform between
      // UpdateLocal and UpdateComplete nor raises an UpdateWorld event.
      UpdateLocal?.Invoke(this);
      UpdateComplete?.Invoke(this);
    }
  }

  public static class SkeletonExtensions {
    public static Color GetColor(this Skeleton skeleton) => new Color(skeleton.r, skeleton.g, skeleton.b, skeleton.a);

    public static void SetColor(this Skeleton skeleton, Color color) {
      skeleton.r = color.r; skeleton.g = color.g; skeleton.b = color.b; skeleton.a = color.a;
    }

    public static void SetColor(this Slot slot, Color color) {
      slot.R = color.r; slot.G = color.g; slot.B = color.b; slot.A = color.a;
    }
  }
}

namespace Spine.Unity.MeshGeneration {
  public class SubmeshInstruction {
    public Material material;
  }

  public class SubmeshedMeshInstruction {
    public int vertexCount;
    public readonly List<Attachment> attachmentList = new List<Attachment>();
    public readonly List<SubmeshInstruction> submeshInstructions = new List<SubmeshInstruction>();
  }

  public struct MeshAndMaterials {
    public readonly Mesh mesh;
    public readonly Material[] materials;
    public MeshAndMaterials(Mesh mesh, Material[] materials) { this.mesh = mesh; this.materials = materials; }
  }

  public class ArraysSubmeshedMeshGeneratorUV2 {
    readonly Mesh mesh = new Mesh();
    public bool PremultiplyVertexColors { get; set; } = true;

    public MeshAndMaterials GenerateMesh(SubmeshedMeshInstruction instruction) {
      var n = instruction.vertexCount;
      // The arrays are left zeroed and no triangles are set, so the mesh has no shape. The
      // spine-unity generator fills positions, UVs and colours from the attachments, and this stub
      // ignores both the attachment list and PremultiplyVertexColors.
      mesh.Clear();
      mesh.vertices = new Vector3[n];
      mesh.uv = new Vector2[n];
      mesh.uv2 = new Vector2[n];
      mesh.colors = new Color[n];
      var materials = new Material[instruction.submeshInstructions.Count];
      for (var i = 0; i < materials.Length; i++) materials[i] = instruction.submeshInstructions[i].material;
      return new MeshAndMaterials(mesh, materials);
    }
  }
}
