/*
 * Spawns short-lived tk2d sprite effects for spell bonuses and magic shots: fire beams with
 * flares, radial life rays, ice spikes, electric arcs, and a trail of particles along a shot. All
 * of them are built from the two prefabs through SpriteBase.CreateAnimSprite and SetEndPoints.
 * Most placements, angles and sizes are jittered with the tunable fields below. The IEnumerator
 * methods are coroutines that space their effects out with random waits, so callers must start
 * them with StartCoroutine.
 */
using UnityEngine;
using System.Collections;

public class BonusEffects : MonoBehaviourBase {
    public GameObject magicSpritePrefab;
    public GameObject monoMagicSpritePrefab;

    public float effectOffsetZ = 0.5f;

    // Fire
    public float bonusFireDelay = 0.6f;
    public float bonusFireJitter = 5;
    public int bonusFireMaxFlares = 6;
    public float bonusFireWidth = 20f;
    public float bonusFireFlareScale = 2;

    // Life
    public int lifeRayMin = 5;
    public int lifeRayMax = 8;
    public float rayOffsetZ = -5;
    public float lifeRayWidthScale = 30;
    public float lifeRayWidthVariation = 0.5f;
    public float lifeRayLengthScale = 450;
    public float lifeRayLengthVariation = 0.2f;

    // Ice
    public int iceStartSegments = 6;
    public float iceSegmentJitter = 10;
    public float iceWidth = 20;
    public float iceFingerWidth = 10;
    public float iceWidthVariation = 0.1f;
    public float iceOvershootLength = 5;

    // Electric
    public float electricArcCount = 3;
    public float electricDelay = 0.1f;
    public float electricWidth = 20;
    public float shockScaleVariation = 0.5f;

    // Generic shoot magic
    public float shootDensity = 0.1f;
    public float shootAngleVariation = 360;
    public float shootDelay = 0.1f;
    public float shootScaleVariation = 0.2f;

    public IEnumerator ActivateFireBonus(DuelCharacter character, Vector3 sourcePosition, CharBase targetCharBase, int shotCount) {
        AudioController.Play("Thunder Clap", 0.5f, 0, 0);
        Color fireColor = Constants.Instance.GetMagicColor(MagicColor.Red);
        // Each shot triggers one attack through the character, draws a beam to a random bone of
        // the target, and adds a few flares along it.
        for (int i = 0; i < shotCount; i++) {
            character.BonusFireAttack(1f / shotCount);
            var sprite = SpriteBase.CreateAnimSprite(monoMagicSpritePrefab, "QuickBeamA", Vector3.zero, Quaternion.identity, 1, fireColor);
            Vector3 targetPos = targetCharBase.GetRandomBone().position;
            // Random.Range(-0.5, 0.5) times the jitter gives an offset of at most half the jitter
            // on each axis, which is ±2.5 units at the default of 5.
            Vector3 jitterPos = new Vector3(bonusFireJitter * Random.Range(-0.5f, 0.5f), bonusFireJitter * Random.Range(-0.5f, 0.5f), 0f);
            Vector3 endPos = targetPos + jitterPos;
            SpriteBase.SetEndPoints(sprite, sourcePosition, endPos, 0, 0, true, bonusFireWidth);
            var spriteTransform = sprite.transform;
            var beamRot = spriteTransform.localRotation;

            // Extra shimmer
			int flareCount = Random.Range(1, bonusFireMaxFlares + 1);
			for (int flareIndex = 0; flareIndex < flareCount; flareIndex++) {
	            Vector3 posDiff = new Vector3(
					bonusFireJitter * Random.Range(-0.5f, 0.5f), 
	                bonusFireJitter * Random.Range(-0.5f, 0.5f), 
	                0f);
                // Flares are placed between 20% and 80% of the way along the beam and reuse the
                // beam's rotation, so they line up with it.
                Vector3 pos = Vector3.Lerp(sourcePosition, endPos, Random.Range(0.2f, 0.8f)) + posDiff; 
                SpriteBase.CreateAnimSprite(magicSpritePrefab, "FlameletC", pos, beamRot, bonusFireFlareScale, Color.white);
            }

            // At the defaults the pause between shots is between 0.18 and 0.6 seconds.
            yield return new WaitForSeconds(bonusFireDelay * Random.Range(0.3f, 1f));
        }
    }

    public void ActivateStamina(Vector3 targetPosition)
    {
        AudioController.Play("Thunder Clap", 0.2f, 0, 0);
        Vector3 pos = targetPosition;
        var color = Constants.Instance.GetMagicColor(MagicColor.Green);
        int rayCount = Random.Range(lifeRayMin, lifeRayMax + 1);
        for (int rayIndex = 0; rayIndex < rayCount; rayIndex++) {
            // Each ray gets its own equal slice of the circle, with a random spot inside that
            // slice. With 5 rays, ray 2 lands somewhere between 144 and 216 degrees, so the rays
            // never bunch together.
            float t = (rayIndex + Random.value) / rayCount;
            float angle = t * 360;

            Quaternion q = Quaternion.Euler(0, 0, angle);
            var sprite = SpriteBase.CreateAnimSprite(monoMagicSpritePrefab, "ExplodeLineA", pos, q, 1, color);
            // At the defaults, widths range from 15 to 45 and lengths from 360 to 540.
            sprite.scale = new Vector3(
                lifeRayWidthScale * (1 + lifeRayWidthVariation * Random.Range(-1f, 1f)),
                lifeRayLengthScale * (1 + lifeRayLengthVariation * Random.Range(-1f, 1f)),
                1
            );
        }
    }

    public void ActivateShield(Vector3 sourcePosition, Vector3 targetPosition) {
        var ice = SpriteBase.CreateAnimSprite(magicSpritePrefab, "IceA", Vector3.zero, Quaternion.identity, 1, Color.white);
        // The main spike runs from source to target and overshoots by iceOvershootLength.
        SpriteBase.SetEndPoints(ice, sourcePosition, targetPosition, 0, iceOvershootLength, true, iceWidth);
        ice.FlipY = true;

        for (int i = 0; i < iceStartSegments; i++) {
            ice = SpriteBase.CreateAnimSprite(magicSpritePrefab, "IceA", Vector3.zero, Quaternion.identity, 1, Color.white);
            // f lies between 0.3 and 0.9, so each smaller finger ends somewhere from 30% to 90% of
            // the way from source to target.
            float f = 0.6f + 0.3f * Random.Range(-1f, 1f);
            Vector3 middlePos = Vector3.Lerp(sourcePosition, targetPosition, f);
            Vector3 posDiff = new Vector3(
				iceSegmentJitter * Random.Range(-0.5f, 0.5f), 
                iceSegmentJitter * Random.Range(-0.5f, 0.5f), 
                0);
            Vector3 pos = targetPosition + posDiff;
            // Fingers start near the target, jittered by up to ±5 units at the default, but on the
            // source's depth plus effectOffsetZ, and point back toward the middle point.
            pos.z = sourcePosition.z + effectOffsetZ;
            SpriteBase.SetEndPoints(ice, pos, middlePos, 0, iceOvershootLength, true, iceFingerWidth  * (1 + iceWidthVariation * Random.Range(-0.5f, 0.5f) ));
            ice.FlipY = true;
        }
    }

    IEnumerator ShockButton(Vector3[] targetPositions) {
        // electricArcCount is a float, so the loop runs for as long as the index is below it,
        // which is 3 arcs at the default.
        for (int arcIndex = 0; arcIndex < electricArcCount; arcIndex++) {
            // Any of the target positions, the first included.
            int buttonIndex = Random.Range(0, targetPositions.Length);
			// Rotations are spread over equal slices of the circle, one slice per arc, in the same
			// way as the life rays.
			Quaternion q = Quaternion.Euler(0, 0, 360 * (arcIndex + Random.value) / electricArcCount);
            Vector3 targetPosition = targetPositions[buttonIndex] + new Vector3(0, 0, effectOffsetZ);
            // The scale ranges from 0.5 to 1.5 at the default variation.
            SpriteBase.CreateAnimSprite(magicSpritePrefab, "ElectricB", targetPosition, q, 1 + shockScaleVariation * Random.Range(-1f, 1f), Color.white);
            yield return new WaitForSeconds(electricDelay * Random.value);
        }
    }

    public IEnumerator ActivateElectric(Vector3 sourcePosition, Vector3[] targetPositions) {
        // The sparks on the buttons run as a separate coroutine, alongside the arcs below.
        StartCoroutine(ShockButton(targetPositions));

        for (int buttonIndex = 0; buttonIndex < targetPositions.Length; buttonIndex++) {
            var sprite = SpriteBase.CreateAnimSprite(magicSpritePrefab, "ElectricB", Vector3.zero, Quaternion.identity, 1, Color.white);
			// Targets are moved onto the source's depth plane so each arc lies flat between the
			// two points.
			Vector3 targetPos = SpriteBase.ProjectPointToPlane(targetPositions[buttonIndex], sourcePosition.z);
			Vector3 p0, p1;
            // Half the time the endpoints are swapped, so arcs are drawn in either direction at
            // random.
            if (Random.value < 0.5f) {
                p0 = targetPos;
                p1 = sourcePosition;
            }
            else {
                p1 = targetPos;
                p0 = sourcePosition;
            }
            SpriteBase.SetEndPoints(sprite, p0, p1, 0, 0, true, electricWidth);
            yield return new WaitForSeconds(electricDelay * Random.value);
        }
    }

    public IEnumerator ShootMagic(MagicColor magicColor, Vector3 sourcePosition, Vector3 targetPosition) {
        string clipName;
        switch (magicColor) {
            case MagicColor.Red: clipName = "FlameletC"; break;
            case MagicColor.Green: clipName = "LifeLeafA"; break;
            case MagicColor.Yellow: clipName = "ElectricB"; break;
            case MagicColor.Blue: clipName = "IceA"; break;
            default: clipName = string.Empty; break;
        }

        Vector3 shootDir = targetPosition - sourcePosition;
        float shootLength = shootDir.magnitude;
        // The count is the distance times the density, truncated. A shot of 95 units at 0.1 makes
        // 9 sprites. A shot shorter than 10 units makes none, and the sparks burst at once.
        int shootCount = (int)(shootLength * shootDensity);
        float angleBase = SpriteBase.GetZRotationFromXYDir(shootDir);

        for (int shootIndex = 0; shootIndex < shootCount; shootIndex++) {
            // Sprites are spread evenly along the path with a random spot inside each segment,
            // which also keeps shootT from reaching a division by zero when shootCount is 0.
            float shootT = (shootIndex + Random.value) / shootCount;
            Vector3 shootPos = Vector3.Lerp(sourcePosition, targetPosition, shootT);
            shootPos.z += effectOffsetZ;
            // With the default variation of 360, the offset is ±180 degrees, so particles can face
            // in any direction.
            Quaternion q = Quaternion.Euler(0, 0, angleBase + shootAngleVariation * Random.Range(-0.5f, 0.5f));
            SpriteBase.CreateAnimSprite(magicSpritePrefab, clipName, shootPos, q, 1 + shootScaleVariation * Random.Range(-1f, 1f), Color.white);
            yield return new WaitForSeconds(shootDelay * Random.value);
        }

        MagicFightManager.Instance.EnergyBeam.BurstSparks();
    }
}
