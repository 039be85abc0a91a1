// Stand-in for Unity UI Extensions' UILineRenderer (in the studio's locally modified copy, which adds
// SelectedMaterial/UnselectedMaterial): draws nothing; the points and materials are kept.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField] Vector2[] m_points = new Vector2[2];

        /// <summary>The material the game shows for a selected line (local addition to the package).</summary>
        public Material SelectedMaterial;

        /// <summary>The material the game shows for an unselected line (local addition to the package).</summary>
        public Material UnselectedMaterial;

        /// <summary>The line's points; two zero points by default, edited in place or replaced.</summary>
        public Vector2[] Points
        {
            get => m_points;
            set => m_points = value;
        }
    }
}
