/*
 * Tests a layer's bit in a mask; layer 3 checks bit 8.
 */
using UnityEngine;

public static class LayerMaskExtensions {
    public static bool IsIncludingLayer(this LayerMask mask, int layer)
    {
        return (1 << layer & mask) != 0;
    }
}
