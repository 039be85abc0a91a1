// Stand-in for Unity's Input System package's UnityEngine.InputSystem.LowLevel and UnityEngine.InputSystem.Users
// namespaces: the game's scripts only name them in `using` lines, so each holds one internal placeholder type for the
// namespace to exist.
namespace UnityEngine.InputSystem.LowLevel
{
    /// <summary>Placeholder: the scripts use nothing from this namespace; it only has to exist.</summary>
    internal static class LowLevelNamespace { }
}

namespace UnityEngine.InputSystem.Users
{
    /// <summary>Placeholder: the scripts use nothing from this namespace; it only has to exist.</summary>
    internal static class UsersNamespace { }
}
