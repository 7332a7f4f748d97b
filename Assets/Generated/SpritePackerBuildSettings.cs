/*
 * Holds one fixed texture format override, wrapped in an Option set to ETC2_RGBA8.
 */
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.Generated {
  public static class SpritePackerBuildSettings {
    public static readonly Option<TextureFormat> textureOverride =
      new Option<TextureFormat>(TextureFormat.ETC2_RGBA8);
  }
}
