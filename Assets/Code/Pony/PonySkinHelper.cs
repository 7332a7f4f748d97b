/*
 * Replaces Spine's mesh building for one SkeletonAnimation with its own generator, set not to
 * premultiply vertex colours. The generated mesh and materials go to this object's MeshFilter and
 * MeshRenderer. setAnimation hooks meshGenerate into the animation's GenerateMeshOverride and
 * moves the hook when a different animation is passed. Awake must run before the first
 * meshGenerate call, since it creates the reused instruction and generator objects.
 */
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using Spine.Unity;
using Spine.Unity.MeshGeneration;
using UnityEngine;

namespace Assets.Code.Pony {
  public class PonySkinHelper : MonoBehaviour, IMB_Awake {
    readonly LazyVal<MeshFilter> mf;
    readonly LazyVal<MeshRenderer> mr;
    SubmeshedMeshInstruction submeshInstructions;
    SkeletonAnimation previousAnim;
    ArraysSubmeshedMeshGeneratorUV2 generator;

    PonySkinHelper() {
      // The components are looked up lazily on first use, not during construction.
      mf = F.lazy<MeshFilter>(GetComponent<MeshFilter>);
      mr = F.lazy<MeshRenderer>(GetComponent<MeshRenderer>);
    }

    public void Awake() {
      submeshInstructions = new SubmeshedMeshInstruction();
      generator = new ArraysSubmeshedMeshGeneratorUV2 { PremultiplyVertexColors = false };
    }

    public void meshGenerate(SkeletonRenderer.SmartMesh.Instruction instruction) {
      // Generate Submesh Instructions.
      submeshInstructions.vertexCount = instruction.vertexCount;
      // The reused instruction object is cleared and refilled on every call instead of being
      // reallocated.
      submeshInstructions.attachmentList.Clear();
      submeshInstructions.attachmentList.AddRange(instruction.attachments);
      submeshInstructions.submeshInstructions.Clear();
      submeshInstructions.submeshInstructions.AddRange(instruction.submeshInstructions);

      // Generate mesh and populate.
      var mam = generator.GenerateMesh(submeshInstructions);

      // Assign mesh and materials.
      mf.get.mesh = mam.mesh;
      mr.get.sharedMaterials = mam.materials;
    }

    public void setAnimation(SkeletonAnimation anim) {
      // Passing the same animation again does nothing, so the handler is never added twice to one
      // animation.
      if (previousAnim != null) {
        if(previousAnim != anim) {
          // unsubscribe from old pony animation
          previousAnim.GenerateMeshOverride -= this.meshGenerate;
          
          // Register the callback
          anim.GenerateMeshOverride += this.meshGenerate;
          mr.get.enabled = true;
        }
      } else {
        // Register the callback
        anim.GenerateMeshOverride += this.meshGenerate;
        mr.get.enabled = true;
      }

      previousAnim = anim;
    }
  }
}
