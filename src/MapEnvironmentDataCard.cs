/*
 * Holds visual and sound variants for a map environment. Each Get method returns one element of
 * its array, chosen by UnityEngine.Random.Range. The card yields no DataObject, since Instance is
 * null.
 */
using Nest.Core;
using Nest.Core.Util;
using System;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

[CreateAssetMenu(menuName = "Design/Encounters/MapEnvironment")]
public class MapEnvironmentDataCard : DataCard
{
    [Header("Visuals")]
    public GameObject[] Lighting;
    public GameObject[] Atmosphere;
    public Sprite[] Background;

    [Header("Sounds")]
    public AudioClip[] Music;
    public AudioClip[] Ambience;
    public AudioClip BackgroundMusic;

    /// <summary>
    /// Range with int arguments excludes the upper bound, so every index is valid. Each array still
    /// needs at least one element, or indexing throws. BackgroundMusic has no getter and is read
    /// directly.
    /// </summary>
    public GameObject GetLighting() => Lighting[UnityEngine.Random.Range(0, Lighting.Length)];
    public GameObject GetAtmosphere() => Atmosphere[UnityEngine.Random.Range(0, Atmosphere.Length)];
    public Sprite GetBackground() => Background[UnityEngine.Random.Range(0, Background.Length)];
    public AudioClip GetMusic() => Music[UnityEngine.Random.Range(0, Music.Length)];
    public AudioClip GetAmbience() => Ambience[UnityEngine.Random.Range(0, Ambience.Length)];

    protected override DataObject Instance => null;
}
