// Stand-in for Unity's UI: a slider and an image.
using System;

namespace UnityEngine.UI;

public class Slider : Component
{
    float current;
    public event Action<float> onValueChanged;

    public float value
    {
        get => current;
        set
        {
            // Unity's Slider clamps to its min and max; this one does not.
            if (value != current)
            {
                onValueChanged?.Invoke(current = value);
            }
        }
    }
}

public class Image : Component
{
    public Color color;
}
