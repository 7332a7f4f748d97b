/*
 * Stores per-level assets for a world as a ScriptableObject asset: optional sounds, distance-based
 * sound falloff, screen dirt and splash particles, and sprite-to-sound pairings for hits and
 * driving. Four string-keyed dictionaries hold asset-swap arrays of sprites, prefabs, terrain
 * materials and sounds. Their values are wrapper structs around arrays. The curve and maximum
 * distance fields are only shown when useSoundEffectPlayerDistance is on.
 */
using System;
using System.Collections.Generic;
using AdvancedInspector;
using Assets.Code.Models;
using Assets.Code.Sounds;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.validations;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using Assets.Code.GamePlugins;
using JetBrains.Annotations;

namespace Assets.Code {
  [AdvancedInspector(true)]
  public class WorldBindingLevelPart : ScriptableObject {
    const string GROUP_SOUNDS = "Sounds";
    const string GROUP_PARTICLES = "Particles";
    const string GROUP_BATCH_ADD = "Batch add to levels";
    const string GROUP_ASSET_SWAP = "Asset swap";

    [Serializable]
    public class SpriteArrayDictionary : UDictionary<string, SpriteArray> { }
    [Serializable]
    public class PrefabArrayDictionary : UDictionary<string, PrefabArray> { }
    [Serializable]
    public class Ferr2DMatArrayDictionary : UDictionary<string, Ferr2DMatArray> { }
    [Serializable]
    public class SoundInfoArrayDictionary : UDictionary<string, SoundInfoArray> { }

    [Group(GROUP_SOUNDS, Description = "All sounds are optional")]
    public SoundInfo customCoinSound;
    [Group(GROUP_SOUNDS, Description = "All sounds are optional")]
    public SoundInfo carShakeSound;
    [Group(GROUP_SOUNDS, Description = "All sounds are optional")]
    public SoundInfo finishSound;
    [Group(GROUP_SOUNDS, Description = "All sounds are optional")]
    public SoundInfo startSound;

    [Group(GROUP_SOUNDS)] public bool useSoundEffectPlayerDistance;
    /// <summary>
    /// Exists only as the inspector condition for soundDistanceCurve and soundMaxDistance.
    /// </summary>
    bool useSoundEffectDistance => useSoundEffectPlayerDistance;
    [Group(GROUP_SOUNDS), Inspect("useSoundEffectDistance")]
    public AnimationCurve soundDistanceCurve;

    [Group(GROUP_SOUNDS)]
    public AudioMixerGroup carAudioGroup;

    [Group(GROUP_PARTICLES), SerializeField, FormerlySerializedAs("screenDirtOpt")]
    ScreenDirtOption _screenDirtOpt;
    public ScreenDirtOption screenDirtOpt { get { return _screenDirtOpt; } }
    /// <summary>
    /// Concrete subclass so the optional screen dirt data can be serialized by Unity.
    /// </summary>
    [Serializable] public class ScreenDirtOption : UnityOption<ScreenDirtData> {}

    /// <summary>
    /// The dictionaries start empty, never null, so a new asset can be read without null checks.
    /// </summary>
    [Group(GROUP_ASSET_SWAP), Expandable(AlwaysExpanded = true)]
    public SpriteArrayDictionary assetSwapSprites = new SpriteArrayDictionary();

    [Group(GROUP_ASSET_SWAP), Expandable(AlwaysExpanded = true)]
    public PrefabArrayDictionary assetSwapPrefabs = new PrefabArrayDictionary();

    [Group(GROUP_ASSET_SWAP), Expandable(AlwaysExpanded = true)]
    public Ferr2DMatArrayDictionary assetSwapFerrMat = new Ferr2DMatArrayDictionary();

    [Group(GROUP_ASSET_SWAP), Expandable(AlwaysExpanded = true)]
    public SoundInfoArrayDictionary assetSwapSoundInfo = new SoundInfoArrayDictionary();

    /// <summary>
    /// Each entry pairs a sprite with the one-shot sound meant for hits on it; driveSoundData does
    /// the same with continuous sounds.
    /// </summary>
    [Group(GROUP_SOUNDS)]
    public List<HitSoundData> hitSoundData = new List<HitSoundData>();

    [Group(GROUP_SOUNDS)]
    public List<DriveSoundData> driveSoundData = new List<DriveSoundData>();

    /// <summary>
    /// Default 50; shown only when distance-based sound is enabled.
    /// </summary>
    [Group(GROUP_SOUNDS), Inspect("useSoundEffectDistance")]
    public float soundMaxDistance = 50.0f;

    [Group(GROUP_PARTICLES)]
    public List<SplashParticleData> splashParticles = new List<SplashParticleData>();

    [Serializable, Expandable] public class HitSoundData {
      public Sprite sprite;
      public SoundInfo sound;
    }

    [Serializable, Expandable] public class DriveSoundData {
      public Sprite sprite;
      public ContinuousSoundInfo sound;
    }

    [Serializable, Expandable] public class SplashParticleData {
      /// <summary>
      /// The inspector edits this as a tag field, so it should name an existing Unity tag.
      /// </summary>
      [TextField(TextFieldType.Tag)] public string tag;
      public GameObject particle;
      /// <summary>
      /// Defaults to 1.
      /// </summary>
      public float emitCountMultiplier = 1f;
    }

    /// <summary>
    /// Unity cannot serialize an array nested directly in a collection, so each dictionary value
    /// wraps its array in a struct like this one.
    /// </summary>
    [Serializable]
    public struct SoundInfoArray {
      [NotNull, Collection(AlwaysExpanded = true)]
      public SoundInfo[] array;
    }

    [Serializable]
    public struct SpriteArray {
      [NotNull, Collection(AlwaysExpanded = true)]
      public Sprite[] array;
    }

    [Serializable]
    public struct PrefabArray {
      [NotNull, Collection(AlwaysExpanded = true)]
      public GameObject[] array;
    }

    [Serializable]
    public struct Ferr2DMatArray {
      [NotNull, Collection(AlwaysExpanded = true)]
      public Ferr2DT_TerrainMaterial[] array;
    }
  }
}
