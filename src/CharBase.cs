/*
 * Builds and drives an animated duel character. Start instantiates the BoneAnimation prefab,
 * caches bones and cast clip indices, and registers for clip triggers. PlayAction picks the
 * animation; for a cast, a ClipEnd trigger moves into the cast loop. From then on, Update blends
 * the loop and tired clips by stamina and emits depleted sprites when stamina is low. Stamina
 * stays within 0 to 1, and tuning comes from the shared CharCommonData; most members need Start to
 * have run.
 */
using UnityEngine;
using SmoothMoves;

public class CharBase : MonoBehaviourBase
{
	public enum Action
	{
		Stand,
		Cast,
		CastStrong,
		Win,
		Defeat
	}

	public GameObject charAnimPrefab;
	protected BoneAnimation charAnim;

	//swap materials for customized outfit
	public Material origMat;
	public Material newMat;

	public CharCommonData charData;

	protected Transform magicSourceTransform;
	protected Transform headTransform;

	/// <summary>
	/// Clip indices stay -1 until Start; a negative index means the clip is absent, and the calls
	/// that use it are skipped.
	/// </summary>
	private int castLoopClip = -1;
	private int castTiredClip = -1;
	private int castAgainClip = -1;
	private int castReviveClip = -1;
	private int castHitClip = -1;
	private bool castLoopPlaying = false;
	private AnimationStateSM castTiredAnimSM;

	private float stamina = 1.0f;
	private float staminaIndicator = 1.0f;
	public Rect staminaDepletedBounds = new Rect(-5f, 15, 10f, 0);

	protected Action action;
	private int animCounter = 0;
	protected bool magicOn = false;

	private Transform bodyTransform;

	public float Stamina
	{
		get { return stamina; }
		set { stamina = Mathf.Clamp(value, 0f, 1f); }
	}

	public Transform MagicSourceTransform { get { return magicSourceTransform; } }
	
	public bool MagicOn { get { return magicOn; } }

	public virtual void Start()
	{
		// The animation object goes under this character with an identity local transform, so it
		// moves with it.
		GameObject charAnimObject = Singleton<GameManager>.Instance.InstantiateDynamic(charAnimPrefab);
		Transform charAnimTransform = charAnimObject.transform;
		charAnimTransform.parent = this.transform;
		charAnimTransform.localPosition = Vector3.zero;
		charAnimTransform.localRotation = Quaternion.identity;
		charAnimTransform.localScale = Vector3.one;
		charAnim = charAnimObject.GetComponent<BoneAnimation>();

		// Applies newMat, whether it was set in the inspector or stored by ChangeMaterial before
		// Start.
		if (newMat != null && origMat != null)
		{
			charAnim.SwapMaterial(origMat,newMat);
		}

		magicSourceTransform = charAnim.GetBoneTransform("MagicSource");
		headTransform = charAnim.GetBoneTransform("Head");

		charAnim.Play ("Stand");
		magicOn = false;

		charAnim.RegisterUserTriggerDelegate(UserTriggerCallback);

		castLoopClip = charAnim.GetAnimationClipIndex("CastLoop");
		castTiredClip = charAnim.GetAnimationClipIndex("CastTired");
		castAgainClip = charAnim.GetAnimationClipIndex("CastAgain");
		castReviveClip = charAnim.GetAnimationClipIndex("CastRevive");
		castHitClip = charAnim.GetAnimationClipIndex("CastHit");
	}

	public void ChangeMaterial(Material alternateMat)
	{
		if (charAnim == null)//if anim doesnt exist yet
		{
			newMat = alternateMat; //set this incase start hasnt been called yet
		}
		else if (origMat != null)//otherwise ok
		{
			charAnim.SwapMaterial(origMat,alternateMat);
		}
	}

	protected void DuplicateMesh()
	{
		// Gives this character its own copy of the mesh and points both the renderer and the
		// BoneAnimation at it, so later changes do not reach other users of the shared mesh.
		Mesh origMesh = charAnim.GetComponent<SkinnedMeshRenderer>().sharedMesh;
		Mesh newMesh = (Mesh)Object.Instantiate(origMesh);
		charAnim.GetComponent<SkinnedMeshRenderer>().sharedMesh = newMesh;
		charAnim.mMesh = newMesh;
	}

	public void PlayAction(Action newAction)
	{
		action = newAction;
		// magicOn is cleared on every action and set again only by a MagicOn trigger in the new
		// animation.
		magicOn = false;
		switch (action)
		{
			case Action.Stand:
				charAnim.CrossFade("Stand");
				break;
			case Action.Cast:
				charAnim.CrossFade("CastBegin");
				// The loop counts as not playing until the CastBegin clip sends ClipEnd to
				// UserTriggerCallback.
				castLoopPlaying = false;
				break;
			case Action.CastStrong:
				charAnim.CrossFade("CastStrong");
				int i = charAnim.GetAnimationClipIndex("CastStrongLoop");
				if (i >= 0)
				{
					charAnim.CrossFadeQueued(i);
				}
				break;
			case Action.Win:
				charAnim.CrossFade("Win");
				// Win queues WinLoop when the character has it and otherwise returns to Stand.
				int j = charAnim.GetAnimationClipIndex("WinLoop");
				if (j >= 0)
				{
					charAnim.CrossFadeQueued(j);
				}
				else
				{
					charAnim.CrossFadeQueued("Stand");
				}
				break;
			case Action.Defeat:
				charAnim.CrossFade("Defeat");
				break;
		}
	}

	public void CastAgain(bool revive)
	{
		// A revive without a CastRevive clip falls back to CastAgain; with neither clip, nothing
		// plays.
		if (revive && castReviveClip >= 0)
		{
			charAnim.Play(castReviveClip);
		}
		else if (castAgainClip >= 0)
		{
			charAnim.Play(castAgainClip);
		}
	}

	public void HitWhileCasting()
	{
		if (castHitClip >= 0)
		{
			charAnim.Play(castHitClip);
			// Stamina drops only when the hit clip exists. With the default 0.21, stamina 0.5
			// becomes 0.29 and 0.1 becomes 0.
			stamina = Mathf.Clamp01(stamina - charData.staminaHitAmount);
		}
	}

	protected virtual void UserTriggerCallback(UserTriggerEvent triggerEvent)
	{
		if (triggerEvent.tag == "MagicOn")
		{
			magicOn = true;
		}
		else if (triggerEvent.tag == "ClipEnd" && action == Action.Cast)
		{
			charAnim.Play("CastLoop");
			if (castTiredClip >= 0)
			{
				// The tired clip starts at weight 0; Update then sets both weights each frame from
				// stamina.
				charAnim.Blend(castTiredClip, 0);
			}

			castLoopPlaying = true;
		}
	}

	/// <summary>
	/// Each release of A plays the next of Cast, Defeat, Cast, Win; after Win the counter is set to
	/// -1, so the increment brings it back to 0.
	/// </summary>
	protected void UpdateAnimTest()
	{
		if (Input.GetKeyUp(KeyCode.A))
		{
			if (animCounter == 0)
			{
				PlayAction(Action.Cast);
			}
			else if (animCounter == 1)
			{
				PlayAction(Action.Defeat);
			}
			else if (animCounter == 2)
			{
				PlayAction(Action.Cast);
			}
			else if (animCounter == 3)
			{
				PlayAction(Action.Win);
				animCounter = -1;
			}

			animCounter++;
		}
	}

	public void StaminaReset()
	{
		stamina = 1.0f;
		staminaIndicator = stamina;
	}

	private void EmitStaminaDepleteSprite()
	{
		// The default Rect(-5, 15, 10, 0) gives an x offset from -5 to 5 and a fixed y of 15 above
		// the head. The rotation varies by half the variation each way, so ±5 degrees for 10.
		Vector3 epos = headTransform.position + new Vector3(Random.Range(staminaDepletedBounds.xMin, staminaDepletedBounds.xMax), Random.Range(staminaDepletedBounds.yMin, staminaDepletedBounds.yMax), charData.staminaDepletedOffsetZ);
		SpriteBase.CreateAnimSprite(charData.duelMagicSpritePrefab, "LifeDepletedA", epos, Quaternion.Euler(0, 0, charData.staminaDepletedRotateVariation * Random.Range(-0.5f, 0.5f)), 1.0f, Color.white);
	}

	protected virtual void Update()
	{
		UpdateAnimTest();

		if (action == Action.Cast && castLoopPlaying)
		{
			// The per-frame chance is rate times frame time, about 2.5 sprites per second at the
			// default; at 50 frames per second, each frame has a 0.05 chance.
			if (stamina <= charData.staminaDepleteThreshold && Random.value < charData.staminaDepletedSpriteEmitRate * Time.deltaTime)
			{
				EmitStaminaDepleteSprite();
			}

			staminaIndicator = StepTowardValue(staminaIndicator, stamina, charData.staminaTransferRate, Time.deltaTime);
			// The indicator snaps to stamina once it is within staminaTransferMin, 0.02 by
			// default.
			if (Mathf.Abs(stamina - staminaIndicator) < charData.staminaTransferMin)
			{
				staminaIndicator = stamina;
			}
	
			if (castTiredClip >= 0)
			{
				// Maps stamina from the threshold to 1 onto weights 0 to 1. With threshold 0.2,
				// stamina 0.6 gives 0.5 of each clip. At or below the threshold the tired clip has it
				// all.
				float w = Mathf.Clamp01((stamina - charData.staminaDepleteThreshold) / (1.0f - charData.staminaDepleteThreshold));

				charAnim[castLoopClip].weight = w;
				charAnim[castTiredClip].weight = 1 - w;
			}
		}
	}

	public virtual Vector3 BasePosition
	{
		get 
		{
			// Looks up the Body bone on every call and drops its height, so the result lies on y =
			// 0; without the bone it is the origin.
			Transform bodyTransform = charAnim.GetBoneTransform("Body");
			
			if (bodyTransform != null)
			{
				Vector3 bodyPosition = bodyTransform.position;
				return new Vector3(bodyPosition.x, 0, bodyPosition.z);
			}
			
			return Vector3.zero;
		}
	}

	public Transform BodyTransform
	{
		get 
		{
			if (bodyTransform == null)
			{
				bodyTransform = charAnim.GetBoneTransform("Body");
			}
			
			return bodyTransform;
		}
	}

	public Transform GetRandomBone()
	{
		// The integer Random.Range excludes its maximum, so every bone can be picked; the array
		// must not be empty.
		int i = Random.Range(0, charAnim.mBoneTransforms.Length);

		return charAnim.mBoneTransforms[i];
	}

	public void SetCostumeColor(Color c)
	{
		if (newMat != null)
		{
			//need to copy new material to ensure only particular char gets new color
			Material copyMat = new Material(newMat);
			// Each call copies the current newMat. Before Start, ChangeMaterial only stores the
			// copy for Start to apply.
			newMat = copyMat;
			newMat.SetColor("_AltColor", c);
			ChangeMaterial(copyMat);
		}
	}

	public void SetActive(bool active)
	{
		if (charAnim != null)
		{
			// Only the renderer is toggled; the object and its scripts keep running. Before Start
			// nothing happens.
			charAnim.GetComponent<SkinnedMeshRenderer>().enabled = active;
		}
	}

	private float playSpeed = 1f;

	public float PlaySpeed
	{
		get { return playSpeed; }
		set
		{
			playSpeed = value;

			// The speed is applied to each animation state charAnim holds now, so charAnim must
			// already exist.
			foreach (AnimationStateSM animState in charAnim)
			{
				animState.speed = value;
			}
		}
	}
}
