/*
 * Circle record for the GPU buffer; GetSize gives its 16-byte stride.
 */
using UnityEngine;

public struct Circle
{
    public Vector2Int center;
    public float radius;
    public float thickness;

    public static int GetSize()
    {
        return sizeof(int) * 2 + sizeof(float) + sizeof(float);
    }
}
