/*
 * Enemies report how many looks they have and pick one by index.
 */
using UnityEngine;

public abstract class Enemy : CharBase
{
	public abstract int VariationCount { get; }
	public abstract void SetVariation(int variation);
}
