/*
 * Shared tuning for characters: CharBase reads the stamina hit, threshold, indicator and
 * depleted-sprite values, and the sprite prefab, through its charData reference.
 */
using UnityEngine;
using SmoothMoves;

public class CharCommonData : MonoBehaviourBase
{
	public GameObject statusBarPrefab;

	public GameObject duelMagicSpritePrefab;

	public float staminaDepletedSpriteEmitRate = 2.5f;
	public float staminaHitAmount = 0.21f;
	public float staminaDepletedOffsetZ = 10f;
	public float staminaDepletedRotateVariation = 10f;
	public float staminaDepleteThreshold = 0.2f;
	public float staminaTransferRate = 4;
	public float staminaTransferMin = 0.02f;
}
