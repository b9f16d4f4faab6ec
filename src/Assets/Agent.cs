/*
 * Per-agent record for the GPU buffer; GetSize sums its fields to a 24-byte stride.
 */
using UnityEngine;

public struct Agent
{
    public Vector2 position;
    public float angle;
    public Vector2Int circleCenter;
    public int hasFood;

    public static int GetSize()
    {
        return sizeof(float) * 2 + sizeof(float) + sizeof(int) * 2 + sizeof(int);
    }
}
