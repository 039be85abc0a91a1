/*
 * Plays a spawned visual effect as a sequence, either held at a source or flown from source to
 * target as a projectile. Setup stores the endpoints, speed multiplier and damage split, and
 * OnPlay then starts a timeout watcher and the main handler coroutine. The handler spawns an
 * optional warm-up effect at the target, waits Delay and spawns the main effect. It then either
 * holds for Duration, or moves the effect along curves to the target and spawns a hit effect
 * there. In both modes Finish is called at a timed point, after which a follow-up coroutine
 * removes the spawned objects and this one; Kill can end everything at once.
 */
using System.Collections;
using UnityEngine;

public class SpecialEffectVisualSequence : VisualSequence
{
    public Vector3 SpawnOffset = Vector3.zero;
    /// <summary>
    /// Vertical lift added to the warm, main and hit spawn points but not to the projectile's
    /// destination, so projectiles descend by this amount during flight.
    /// </summary>
    private Vector3 hightOffset = new Vector3(0, 5.75f, 0);
    public GameObject VisualPrefab;
    public Vector3 Scale = Vector3.one;

    public EffectType Type;
    public bool DynamicRotation = false;
    [Header("Static Effect Settings")]
    [Range(0, 10)]
    public float Duration = 1f;
    public float MaxDuration = 3f;
    public float DestroyDuration = 1f;
    public Vector3 HitScale = Vector3.one;
    public Vector3 WarmScale = Vector3.one;

    [Header("Projectile Settings")] public GameObject VisualEffectOnProjectileHit;
    public GameObject VisualEffectOnProjectileWarm;
    [Range(0, 10)]
    public float ProjectileHitDuration = 1f;
    public float TravelSpeed = 10f;
    /// <summary>
    /// Playback multiplier set by Setup; most waits are divided by it, so a value of 2 halves them,
    /// but MaxDuration and Delay ignore it.
    /// </summary>
    private float speedModifier = 1;
    public float Delay = 0f;

    public AnimationCurve HeightCurve = AnimationCurve.Constant(0f, 1f, 0f);
    public AnimationCurve ApproachCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public Vector3 TargetOffset = Vector3.zero;

    [Range(0, 1)]
    public float ShakeStrength = 0.35f;
    [Range(0, 1)]
    public float ShakeDuration = 0.2f;
    [Header("Screenshake Settings")]
    public float ShakeTimer = 0f;

    [Header("Damage")]
    [Range(0, 1)]
    public float DamageTriggerTimer = 0.5f;
    /// <summary>
    /// Fraction of ProjectileHitDuration left after the damage point; with the default trigger of
    /// 0.5 it is 0.5, so both waits together add up to the full hit duration.
    /// </summary>
    private float damageTimeRemaining = 0;

    private Transform source;
    private Transform target;

    private GameObject effect;
    private GameObject warmEffect;

    private float startTime;

    public enum EffectType
    {
        StaticEffect,
        Projectile
    }

    /// <summary>
    /// Must run before playback: it supplies the transforms and sets speedModifier and
    /// damageTimeRemaining, which otherwise stay at 1 and 0.
    /// </summary>
    public void Setup(Transform source, Transform target = null, float speed = 1)
    {
        this.source = source;
        this.target = target;

        // A static effect may be given only a target and then spawns there, since the handler
        // destroys this object when source is missing.
        if (Type == EffectType.StaticEffect)
        {
            if (target != null && source == null)
                this.source = target;
        }

        this.speedModifier = speed;
        this.damageTimeRemaining = 1 - DamageTriggerTimer;
    }

    protected override void OnPlay()
    {
        // startTime anchors the timeout that MaxDurationCheck measures.
        startTime = Time.time;
        StartCoroutine(MaxDurationCheck());
        StartCoroutine(VisualEffectHandler());
    }

    IEnumerator Shake()
    {
        // The shake delay scales with speed; the shake itself is skipped when no ScreenShake
        // instance exists.
        yield return new WaitForSeconds(ShakeTimer / speedModifier);

        ScreenShake.Instance?.ShakeScreen(ShakeStrength, ShakeDuration);
    }

    IEnumerator MaxDurationCheck()
    {
        // Once MaxDuration seconds of game time pass while still playing, Finish is forced
        // regardless of speedModifier.
        while (IsPlaying)
        {
            if (Time.time - startTime > MaxDuration)
            {
                Finish();
                break;
            }

            yield return null;
        }
    }

    IEnumerator VisualEffectHandler()
    {
        // Without a source there is no spawn point, so this object is removed before anything is
        // created.
        if (!source)
        {
            Destroy(gameObject);
            yield break;
        }

        // The warm-up effect appears at the target, not the source, so target must be set whenever
        // this prefab is assigned.
        if (VisualEffectOnProjectileWarm)
        {
            warmEffect = Instantiate(VisualEffectOnProjectileWarm, target.position + SpawnOffset + hightOffset,
                VisualEffectOnProjectileWarm.transform.rotation);
            warmEffect.transform.localScale = new Vector3(warmEffect.transform.localScale.x * WarmScale.x,
                warmEffect.transform.localScale.y * WarmScale.y, warmEffect.transform.localScale.z * WarmScale.z);

            // Dynamic rotation pointing from effect.position to target
            if (DynamicRotation)
            {
                // Find direction to target
                Vector3 direction = target.position - source.position;
                // Align to direction
                warmEffect.transform.rotation =
                    Quaternion.Euler(0,
                        Vector3.Dot(direction,
                            source.up),
                        0);
            }

            // Set layer to PlayerUI to render on top of everything
            warmEffect.layer = 13;

            // Set layer to PlayerUI for all children including 2nd layer
            foreach (Transform child in warmEffect.transform)
            {
                child.gameObject.layer = 13;
                foreach (Transform child2 in child.transform)
                {
                    child2.gameObject.layer = 13;
                }
            }
        }

        if (Delay > 0) yield return new WaitForSeconds(Delay);

        // The prefab's own scale is multiplied component-wise by Scale, e.g. 2,2,2 times 0.5,1,1
        // gives 1,2,2.
        effect = Instantiate(VisualPrefab, source.position + SpawnOffset + hightOffset, VisualPrefab.transform.rotation);
        effect.transform.localScale = new Vector3(effect.transform.localScale.x * Scale.x,
            effect.transform.localScale.y * Scale.y, effect.transform.localScale.z * Scale.z);

        // Dynamic rotation pointing from effect.position to target
        if (DynamicRotation)
        {
            // Find direction to target
            Vector3 direction = effect.transform.position - (target.position + new Vector3(0, effect.transform.position.y, 0));
            // Align to direction
            Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up);
            effect.transform.rotation = rotation;
        }

        // Set layer to PlayerUI to render on top of everything
        if (gameObject.layer != 13)
        {
            gameObject.layer = 13;

            // Set layer to PlayerUI for all children including 2nd layer
            foreach (Transform child in effect.transform)
            {
                child.gameObject.layer = 13;
                foreach (Transform child2 in child.transform)
                {
                    child2.gameObject.layer = 13;
                }
            }
        }

        // Static effects end in this branch: they shake, hold for Duration, then finish and clean
        // up; the projectile code below is not reached.
        if (Type == EffectType.StaticEffect)
        {
            if (ShakeTimer > 0) StartCoroutine(Shake());
            yield return new WaitForSeconds(Duration / speedModifier);
            Finish();

            // HitEffect runs inside this coroutine, so StopAllCoroutines in Kill also cancels the
            // pending cleanup.
            yield return HitEffect();

            yield break;
        }

        // Start and end are fixed once, so a target that moves during flight is not followed.
        Vector3 originalPos = effect.transform.position;
        Vector3 targetPos = target.position + TargetOffset;

        // maxDistance sets flight time independent of speedModifier: TravelSpeed 10 over 20 units
        // takes about 2 seconds. It also scales the arc height.
        float maxDistance = Vector3.Distance(effect.transform.position, targetPos);

        float travelPercentage = 0f;

        // Yielding first leaves the effect at its spawn point for one frame before it moves.
        while (travelPercentage < 1f)
        {
            yield return null;

            // Each frame the position is rebuilt from originalPos via ApproachCurve instead of
            // accumulated, then MoveTowards nudges it at most one speed-scaled step closer; with
            // default curves, travelPercentage 0.5 gives the midpoint plus that step.
            Vector3 current = Vector3.Lerp(originalPos, targetPos, ApproachCurve.Evaluate(travelPercentage));
            current = Vector3.MoveTowards(current, targetPos, TravelSpeed * speedModifier * Time.deltaTime);

            // Increase travel percentage
            travelPercentage += TravelSpeed / maxDistance * Time.deltaTime;

            // Calculate height
            current = new Vector3(current.x,
                maxDistance * 0.5f * HeightCurve.Evaluate(travelPercentage) + current.y, current.z);

            // Calculate rotation
            Quaternion rotation = Quaternion.LookRotation(current - effect.transform.position, Vector3.up);

            // The look direction runs from the previous position to the new one, and the 0.3 blend
            // spreads each turn over several frames.
            if (DynamicRotation)
            {
                effect.transform.rotation = Quaternion.Lerp(effect.transform.rotation, rotation, 0.3f);
            }

            effect.transform.position = current;
        }

        // The flying and warm-up effects are removed before the effect field is reused for the hit
        // effect.
        if (effect)
        {
            Destroy(effect);
        }

        if (warmEffect)
        {
            Destroy(warmEffect);
        }

        // target.position is read again here, so unlike the flight path the hit effect does follow
        // a moved target.
        effect = Instantiate(VisualEffectOnProjectileHit, target.position + TargetOffset + hightOffset,
            VisualEffectOnProjectileHit.transform.rotation);
        effect.transform.localScale = new Vector3(effect.transform.localScale.x * HitScale.x,
            effect.transform.localScale.y * HitScale.y, effect.transform.localScale.z * HitScale.z);

        // Set layer to PlayerUI to render on top of everything
        effect.gameObject.layer = 13;

        // Set layer to PlayerUI for all children including 2nd layer
        foreach (Transform child in effect.transform)
        {
            child.gameObject.layer = 13;
            foreach (Transform child2 in child.transform)
            {
                child2.gameObject.layer = 13;
            }
        }

        if (ShakeTimer > 0) StartCoroutine(Shake());
        // The hit duration is split at DamageTriggerTimer: with ProjectileHitDuration 1, speed 2
        // and trigger 0.5, Finish comes after 0.25 seconds and Kill about 0.35 seconds later.
        yield return new WaitForSeconds(ProjectileHitDuration / speedModifier * DamageTriggerTimer);
        Finish();

        yield return HitProjectileEffect();
    }

    IEnumerator HitEffect()
    {
        // Waits for the part of DestroyDuration beyond Duration, at least 0.1 seconds; with both
        // at their default of 1 the floor applies.
        yield return new WaitForSeconds(Mathf.Max((DestroyDuration - Duration) / speedModifier, 0.1f));

        if (effect)
        {
            Destroy(effect);
        }

        if (warmEffect)
        {
            Destroy(warmEffect);
        }

        if (gameObject)
            Destroy(gameObject);
    }

    IEnumerator HitProjectileEffect()
    {
        // Waits out the remaining share of the hit duration plus a fixed 0.1 seconds before
        // everything is destroyed.
        yield return new WaitForSeconds(ProjectileHitDuration / speedModifier * damageTimeRemaining);
        yield return new WaitForSeconds(0.1f);
        Kill();
    }

    /// <summary>
    /// Removes both spawned effects and this object at once, and can be called from outside to cut
    /// the sequence short.
    /// </summary>
    public void Kill()
    {
        if (effect)
        {
            Destroy(effect);
        }

        if (warmEffect)
        {
            Destroy(warmEffect);
        }

        if (gameObject)
        {
            // Stops the timeout, movement and cleanup coroutines so none of them resumes after
            // Kill has run.
            StopAllCoroutines();
            Destroy(gameObject);
        }
    }
}
