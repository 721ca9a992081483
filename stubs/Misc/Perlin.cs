// Stand-in for the Perlin noise class of the engine's procedural examples: seeded one-dimensional
// gradient noise, smooth, zero at whole numbers, roughly within -1..1.
public class Perlin
{
	readonly float[] gradients = new float[256];
	readonly int[] permutation = new int[512];

	public Perlin(int seed)
	{
		System.Random rng = new System.Random(seed);
		for (int i = 0; i < 256; i++)
		{
			gradients[i] = (float)(rng.NextDouble() * 2.0 - 1.0);
			permutation[i] = i;
		}
		for (int i = 255; i > 0; i--)
		{
			int j = rng.Next(i + 1);
			int swap = permutation[i]; permutation[i] = permutation[j]; permutation[j] = swap;
		}
		for (int i = 0; i < 256; i++) permutation[256 + i] = permutation[i];
	}

	public float Noise(float x)
	{
		int i0 = (int)System.Math.Floor(x);
		float t = x - i0;
		float g0 = gradients[permutation[i0 & 255]], g1 = gradients[permutation[(i0 + 1) & 255]];
		float fade = t * t * t * (t * (t * 6f - 15f) + 10f);
		// Scaled so that the largest values come near 1.
		return 2f * (g0 * t + (g1 * (t - 1f) - g0 * t) * fade);
	}
}
