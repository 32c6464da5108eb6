// Stand-in for LeanTween: tweens of a float or of a GameObject's scale, advanced each frame by
// Time.deltaTime by one LeanTween MonoBehaviour that the player loop drives.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeInOutSine }

public class LTDescr
{
    internal float time, elapsed;
    internal Action<float> apply;
    internal LeanTweenType ease;
    internal Action<float> onUpdate;
    internal Action onComplete;

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    /// <summary>Returns true once the tween has reached its target.</summary>
    internal bool Advance(float deltaTime)
    {
        elapsed += deltaTime;
        float t = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
        apply(ease == LeanTweenType.easeInOutSine ? (1f - MathF.Cos(MathF.PI * t)) * 0.5f : t);
        return t >= 1f;
    }
}

public class LeanTween : MonoBehaviour
{
    private static LeanTween runner;
    private readonly List<LTDescr> tweens = new List<LTDescr>();

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var from = gameObject.transform.localScale;
        return Add(new LTDescr { time = time, apply = f => gameObject.transform.localScale = f >= 1f ? to : from + (to - from) * f });
    }

    public static LTDescr value(float from, float to, float time)
    {
        var d = new LTDescr { time = time };
        d.apply = f => d.onUpdate?.Invoke(f >= 1f ? to : from + (to - from) * f);
        return Add(d);
    }

    private static LTDescr Add(LTDescr d)
    {
        if (runner == null) runner = new GameObject("LeanTween").AddComponent<LeanTween>();
        runner.tweens.Add(d);
        return d;
    }

    private void Update()
    {
        foreach (var d in tweens.ToArray())
        {
            if (d.Advance(Time.deltaTime))
            {
                tweens.Remove(d);
                d.onComplete?.Invoke();
            }
        }
    }

    private void OnDestroy()
    {
        if (runner == this) runner = null;
    }
}
