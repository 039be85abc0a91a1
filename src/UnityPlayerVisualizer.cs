#nullable enable
using Nest.Core.Procedures;
using Nest.Core;
using Nest.Common;
using Nest.Common.Unit.UnitEvent;
using Nest.Core.Procedures.Impl;
using Nest.Core.Procedures.Impl.Extensions;
using UnityEngine;
using UntamedTactics.Components;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UntamedTactics.Presentation;
using UntamedTactics.Domain;

/// <summary>
/// Scene-side player visualizer. It adds nothing to PlayerVisualizer and serves as its Unity
/// component type.
/// </summary>
public class UnityPlayerVisualizer : PlayerVisualizer
{
}
