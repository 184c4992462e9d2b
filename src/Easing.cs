/*
 * Each curve maps a progress value onto an eased one, with 0 mapping to 0 and 1 to 1.
 * Sinusoidal.In gives 1 − cos(π/2) = 1 at k = 1.
 */
using UnityEngine;

// Easing curves: each takes a progress 0..1 and gives the eased progress 0..1.
public static class Easing
{
    public static class Quadratic
    {
        public static float In(float k)
        {
            return k * k;
        }

        public static float Out(float k)
        {
            return k * (2f - k);
        }

        public static float InOut(float k)
        {
            // The curve runs as two halves: k = 0.25 doubles to 0.5 and returns 0.125; k = 0.75
            // becomes 0.5 in the second half and returns 0.875.
            k *= 2f;
            if (k < 1f)
            {
                return 0.5f * k * k;
            }
            k -= 1f;
            return -0.5f * (k * (k - 2f) - 1f);
        }
    }

    public static class Sinusoidal
    {
        public static float In(float k)
        {
            return 1f - Mathf.Cos(k * Mathf.PI / 2f);
        }
    }
}
