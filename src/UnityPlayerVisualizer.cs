/*
 * Unity-side subclass of PlayerVisualizer that adds no members of its own.
 */
#nullable enable
using Nest.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UntamedTactics.Domain;

public class UnityPlayerVisualizer : PlayerVisualizer
{
}
