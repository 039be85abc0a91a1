// Stand-in for the RSG promise library's namespace: CharacterDetails imports RSG but uses none of its types, so this
// placeholder only keeps that using line valid.
namespace RSG
{
    internal static class NamespacePlaceholder
    {
    }
}
