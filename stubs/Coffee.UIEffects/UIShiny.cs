// Stand-in for Coffee's UIEffects UIShiny (a shine sweep over a UI graphic): shows nothing; it keeps whether it
// plays and its effect factor.
using UnityEngine;

namespace Coffee.UIEffects
{
    public class UIShiny : MonoBehaviour
    {
        [SerializeField] float m_EffectFactor = 0.5f;
        [System.NonSerialized] bool m_Playing;

        /// <summary>Position of the shine, clamped to [0, 1].</summary>
        public float effectFactor
        {
            get => m_EffectFactor;
            set => m_EffectFactor = Mathf.Clamp01(value);
        }

        /// <summary>Stand-in only: whether the shine animation was played and not stopped.</summary>
        public bool isPlaying => m_Playing;

        public void Play(bool reset = true)
        {
            if (reset) m_EffectFactor = 0f;
            m_Playing = true;
        }

        public void Stop(bool reset = true)
        {
            if (reset) m_EffectFactor = 0f;
            m_Playing = false;
        }
    }
}
