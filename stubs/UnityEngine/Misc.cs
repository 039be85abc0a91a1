// Stand-in for the Unity engine's small value types and enums (AnimationCurve, Keyframe, Resolution, FullScreenMode, CursorLockMode, CursorMode, KeyCode, Space, LogType): a plain reimplementation so the game's scripts run without the engine.
using System;

namespace UnityEngine
{
    /// <summary>One point of an AnimationCurve.</summary>
    [Serializable]
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>
    /// Curve through keyframes. Evaluate interpolates linearly between neighbouring keys and holds
    /// the first/last value outside the key range; an empty curve evaluates to 0.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])(keys ?? new Keyframe[0]).Clone();
            Array.Sort(this.keys, (p, q) => p.time.CompareTo(q.time));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
            new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            Keyframe last = keys[keys.Length - 1];
            if (time >= last.time)
                return last.value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe k1 = keys[i];
                if (time <= k1.time)
                {
                    Keyframe k0 = keys[i - 1];
                    float span = k1.time - k0.time;
                    if (span <= 0f)
                        return k1.value;
                    return k0.value + (k1.value - k0.value) * ((time - k0.time) / span);
                }
            }
            return last.value;
        }
    }

    /// <summary>A display mode: size in pixels and refresh rate in Hz.</summary>
    [Serializable]
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public enum CursorLockMode
    {
        None = 0,
        Confined = 2,
    }

    public enum CursorMode
    {
        Auto = 0,
    }

    public enum KeyCode
    {
        None = 0,
        E = 101,
        Q = 113,
        X = 120,
        Z = 122,
        Mouse1 = 324,
        Mouse2 = 325,
    }

    public enum Space
    {
        World = 0,
        Self = 1,
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }
}
