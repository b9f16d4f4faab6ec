// Replacement for the DOTween calls the scripts make.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening;

public enum Ease { InOutSine, OutSine }

public class Tween : MonoBehaviour
{
    Action<float> apply;
    float duration, elapsed;
    Ease ease;
    Action complete;

    public Tween SetEase(Ease value) { ease = value; return this; }
    public Tween OnComplete(Action action) { complete = action; return this; }

    internal static Tween Make(float duration, Action<float> apply)
    {
        var tween = new GameObject().AddComponent<Tween>();
        tween.duration = duration;
        tween.apply = apply;
        return tween;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        float t = duration > 0 ? MathF.Min(1, elapsed / duration) : 1;
        // An ease that is never set falls back to InOutSine here, whereas DOTween's default ease
        // is OutQuad.
        apply(ease == Ease.OutSine ? MathF.Sin(t * MathF.PI / 2) : (1 - MathF.Cos(t * MathF.PI)) / 2);
        if (t == 1)
        {
            Destroy(gameObject);
            complete?.Invoke();
        }
    }
}

public static class ShortcutExtensions
{
    public static Tween DOColor(this Image image, Color end, float duration)
    {
        var a = image.color;
        return Tween.Make(duration, t => image.color = new Color(a.r + (end.r - a.r) * t, a.g + (end.g - a.g) * t, a.b + (end.b - a.b) * t, a.a + (end.a - a.a) * t));
    }

    public static Tween DOMoveX(this RectTransform target, float end, float duration)
    {
        float x = target.position.x;
        return Tween.Make(duration, t => target.position.x = x + (end - x) * t);
    }
}
