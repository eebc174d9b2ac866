/*
 * Computes one-dimensional gradient noise in -1..1 from a seeded permutation table. Setting Seed
 * rebuilds the table by shuffling 0..255 and repeating it to 512 entries. Generate adds the
 * gradient terms of the two whole numbers around x, each faded by (1 - d²)⁴.
 */
using System;

public static class Simplex {

    private static int seed;
    private static byte[] perm = BuildPermutation(0);

    public static int Seed {
        get { return seed; }
        set {
            perm = BuildPermutation(value);
            seed = value;
        }
    }

    private static byte[] BuildPermutation(int seed) {
        byte[] p = new byte[512];
        byte[] source = new byte[256];
        for (int i = 0; i < 256; i++)
            source[i] = (byte)i;

        Random random = new Random(seed);
        for (int i = 255; i > 0; i--) {
            int j = random.Next(i + 1);
            byte aux = source[i];
            source[i] = source[j];
            source[j] = aux;
        }

        for (int i = 0; i < 512; i++)
            p[i] = source[i & 255];
        return p;
    }

    public static float Generate(float x) {
        byte[] p = perm;

        // For x = 2.25: i0 = 2, x0 = 0.25, t0 = 0.9375² ≈ 0.879, so n0 ≈ 0.773 × Grad(p[2], 0.25).
        // At a whole x both terms are 0, and & 255 wraps negative x too.
        int i0 = (int)Math.Floor(x);
        int i1 = i0 + 1;
        float x0 = x - i0;
        float x1 = x0 - 1f;

        float t0 = 1f - x0 * x0;
        t0 *= t0;
        float n0 = t0 * t0 * Grad(p[i0 & 255], x0);

        float t1 = 1f - x1 * x1;
        t1 *= t1;
        float n1 = t1 * t1 * Grad(p[i1 & 255], x1);

        float result = 0.395f * (n0 + n1);
        if (result > 1f)
            return 1f;
        if (result < -1f)
            return -1f;
        return result;
    }

    private static float Grad(int hash, float x) {
        int h = hash & 15;
        float grad = 1f + (h & 7);
        if ((h & 8) != 0)
            grad = -grad;
        return grad * x;
    }
}
