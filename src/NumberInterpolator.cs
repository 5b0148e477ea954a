/*
 * Returns coroutines that move a float or int from one value to another over time, reporting each
 * frame's value through a callback. Both overloads normalize elapsed time, shape it with an
 * optional curve, lerp, and finish by reporting the exact end value before calling onComplete.
 */
using System;
using System.Collections;
using UnityEngine;

public static class NumberInterpolator
{
    /// <summary>
    /// Interpolates a float value from 'from' to 'to' over 'duration' seconds.
    /// Calls onValueUpdated each frame with the current interpolated value.
    /// Optionally calls onComplete when finished.
    /// </summary>
    public static IEnumerator Interpolate(
        float from,
        float to,
        float duration,
        Action<float> onValueUpdated,
        Action onComplete = null,
        AnimationCurve curve = null)
    {
        // A zero or negative duration reports 'to' and completes at once without waiting a frame,
        // which also avoids dividing by zero below.
        if (duration <= 0f)
        {
            onValueUpdated?.Invoke(to);
            onComplete?.Invoke();
            yield break;
        }

        if (curve == null)
        {
            curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        }

        float elapsed = 0f;

        while (elapsed < duration)
        {
            // Time advances before evaluating, so the first report is already one frame in; with
            // duration 0.5 and frames of 0.2 the reports use 0.4, 0.8, then clamped 1.0.
            elapsed += Time.deltaTime;
            float normalizedTime = Mathf.Clamp01(elapsed / duration);
            float curvedTime = curve.Evaluate(normalizedTime);

            float currentValue = Mathf.Lerp(from, to, curvedTime);
            onValueUpdated?.Invoke(currentValue);

            yield return null;
        }

        onValueUpdated?.Invoke(to);
        onComplete?.Invoke();
    }

    /// <summary>
    /// Interpolates an int value using rounding.
    /// </summary>
    public static IEnumerator Interpolate(
        int from,
        int to,
        float duration,
        Action<int> onValueUpdated,
        Action onComplete = null,
        AnimationCurve curve = null)
    {
        if (duration <= 0f)
        {
            onValueUpdated?.Invoke(to);
            onComplete?.Invoke();
            yield break;
        }

        if (curve == null)
        {
            curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        }

        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float normalizedTime = Mathf.Clamp01(elapsed / duration);
            float curvedTime = curve.Evaluate(normalizedTime);

            // Rounding the lerped float means consecutive frames can report the same integer when
            // the range is small.
            int currentValue = Mathf.RoundToInt(
                Mathf.Lerp(from, to, curvedTime)
            );

            onValueUpdated?.Invoke(currentValue);

            yield return null;
        }

        onValueUpdated?.Invoke(to);
        onComplete?.Invoke();
    }
}
