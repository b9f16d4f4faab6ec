/*
 * Persistent singleton that holds the circle grid's rows and columns. The first instance survives
 * scene loads and sets both to 5; later copies destroy themselves.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager THIS;
    bool initialized = false;
    public int rows;
    public int columns;

    private void Awake()
    {
        if (!THIS)
        {
            THIS = this;
            DontDestroyOnLoad(this);
            rows = 5;
            columns = 5;
        }
        else
        {
            // A reloaded scene brings a second copy; destroying it keeps THIS and its grid values.
            Destroy(gameObject);
        }
    }

    public bool GetCircles(out int rows, out int columns)
    {
        rows = this.rows;
        columns = this.columns;
        return initialized;
    }
}
