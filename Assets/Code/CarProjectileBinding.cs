/*
 * Holds inspector settings for a car's projectile weapon: the projectile prefab, spawn point,
 * particles, push-back and fire forces, cooldown, shooting rate, projectile count, sound and the
 * code events to fire on each shot. It has no behaviour of its own.
 */
using System;
using AdvancedInspector;
using Assets.Code;
using Assets.Code.Sounds;
using com.beltelor.ObroVia.unity_serialization;
using Assets.modules.code_events.Events;
using JetBrains.Annotations;
using UnityEngine;


namespace Assets.Code {
    public class CarProjectileBinding : MonoBehaviour {
        [NotNull]public ProjectileMovement projectilePrefab;
        [NotNull]public Transform shotPosition;
        [NotNull] public ParticleSystem particles;

        public float pushBackForce = 10f;
        public float fireForce = 30f;
        
        public float fireCooldown = 1f;
        public float projectileShootingRate = 0.4f;

        public int projectileCount = 1;

        public bool inheritCarVelocity;

        [NotNull]
        public ShootingSound shootingSound;
        [Serializable]
        public class ShootingSound : UnityOption<SoundInfo> {}

        [SerializeField, CreateDerived]
        public CodeEvent[] onShootCodeEvent;
    }
}
