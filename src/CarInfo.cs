/*
 * Holds per-car-type settings as an asset: body mass and drag values, sounds, type names, spawn
 * and damage factors, and speeds. The inspector groups the fields under basic and player settings.
 */
using System;
using UnityEngine;

public class CarInfo : ScriptableObject
{
    [EasyEditor.Inspector(group = "Basic Settings")]
    public BodyProperties bodyProperties;
    public SoundEffect soundEffect;
    public SoundEffectSet crashSounds;
    public string carType;
    public string actualCarType;
    public ParticleEmitter sparks;
    [EasyEditor.Inspector(group = "Player Settings")]
    public bool playerControllable;
    public float speedGainPerMinute;
    public float carSpawnFact = 1f;
    public float carDamageFact = 1f;
    public float maxEngineVolume = 1f;
    public float length = 5f;
    public float speed = 10f;
    public float maxSpeed = 100f;
    public float damageMultiplicatorPosFact = 0.0001f;

    /// <summary>
    /// Serializable, so Unity stores these three body values inline inside the CarInfo asset.
    /// </summary>
    [Serializable]
    public class BodyProperties
    {
        public float mass;
        public float drag;
        public float angularDrag;
    }
}
