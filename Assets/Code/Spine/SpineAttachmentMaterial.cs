/*
 * Swaps the material of Spine region and mesh attachments for a copy of a prototype material that
 * keeps the original atlas texture. The first time an attachment is converted, its original atlas
 * region is remembered, so later conversions, even with another prototype, start from that
 * original and not from an earlier converted region. Materials come from a static MaterialCache,
 * requested with the prototype and the original material's instance id.
 */
using System.Collections.Generic;
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Extensions;
using JetBrains.Annotations;
using Spine;
using UnityEngine;

namespace Assets.Code.Spine {
  public class SpineAttachmentMaterial {
    static readonly MaterialCache<int> matCache = new MaterialCache<int>((mat, _) => {});
    
    /// <summary>
    /// Static, so entries last for the app's lifetime and keep their attachments referenced.
    /// </summary>
    static readonly Dictionary<Attachment, AtlasRegion> originalAttachmentRegions
      = new Dictionary<Attachment, AtlasRegion>();

    public static void attachmentUpdateMaterial(
      [NotNull] Attachment attachment, [NotNull] Material materialPrototype
    ) {
      if (!originalAttachmentRegions.ContainsKey(attachment)) {
        // A null region, from an unsupported attachment type or no renderer object, is stored too,
        // so such attachments are skipped on every later call.
        originalAttachmentRegions.Add(attachment, attachmentGetAtlasRegion(attachment));
      }
      
      var originalRegion = originalAttachmentRegions[attachment];
      if (originalRegion == null) return;
      attachmentSetAtlasRegion(attachment, convertRegion(originalRegion, materialPrototype));
    }
    
    public static AtlasRegion convertRegion(
      [NotNull] AtlasRegion originalRegion, [NotNull] Material materialPrototype
    ) {
      var nMat = convertMaterial(
        (Material)originalRegion.page.rendererObject, materialPrototype
      );
      
      // Only the page's rendererObject is set; every other field of the region and page keeps its
      // default.
      return new AtlasRegion { page = new AtlasPage { rendererObject = nMat }};
    }

    public static Material convertMaterial(
      [NotNull] Material originalMaterial, [NotNull] Material materialPrototype
    ) {
      var originalMaterialId = originalMaterial.GetInstanceID();

      var nMat = matCache.add(materialPrototype, originalMaterialId);
      
      // The texture is assigned on every call, so the material always gets the original's current
      // texture.
      nMat.mainTexture = originalMaterial.mainTexture;
      return nMat;
    }

    static AtlasRegion attachmentGetAtlasRegion([CanBeNull] Attachment attachment) {
      switch (attachment) {
        case null: return null;
        // Casts rather than type-tests, so a RendererObject of another type throws
        // InvalidCastException.
        case RegionAttachment ra: return (AtlasRegion) ra.RendererObject;
        case MeshAttachment ma: return (AtlasRegion) ma.RendererObject;
        default: return null;
      }
    }
    
    static void attachmentSetAtlasRegion([CanBeNull] Attachment attachment, AtlasRegion region) {
      if (attachment == null) return;
      switch(attachment) {
        // Attachment types other than region and mesh are left unchanged.
        case RegionAttachment ra: ra.RendererObject = region; break;
        case MeshAttachment ma: ma.RendererObject = region; break;
      }
    }
  }
}
