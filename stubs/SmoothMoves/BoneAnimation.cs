// Stand-in for SmoothMoves' skeletal animation. Bones are the child transforms of the animated
// object, found by name; clips have a name, a length and user triggers (tag and time) that fire as
// a clip plays; queued clips follow the current one; texture, material and colour swaps are kept as
// data. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SmoothMoves
{
	public class UserTriggerEvent
	{
		public string tag;
		public float normalizedTime;
	}

	public delegate void UserTriggerDelegate(UserTriggerEvent triggerEvent);

	[Serializable]
	public class AnimationClipSM
	{
		public string animationName;
		public float length = 1f;
		public bool loop;
		/// <summary>Tags of the user triggers and the times (0..1 of the clip) they fire at.</summary>
		public string[] triggerTags = new string[0];
		public float[] triggerTimes = new float[0];
	}

	public class AnimationStateSM
	{
		public string name;
		public float weight;
		public float speed = 1f;
	}

	public class BoneAnimation : MonoBehaviour, IEnumerable
	{
		public AnimationClipSM[] mAnimationClips = new AnimationClipSM[0];
		public Transform[] mBoneTransforms = new Transform[0];
		public Mesh mMesh;

		readonly List<AnimationStateSM> states = new List<AnimationStateSM>();
		readonly Queue<int> queued = new Queue<int>();
		readonly Dictionary<string, string> textureSwaps = new Dictionary<string, string>();
		readonly Dictionary<string, string> boneTextureSwaps = new Dictionary<string, string>();
		readonly Dictionary<string, Color> boneColors = new Dictionary<string, Color>();
		readonly HashSet<string> hiddenBones = new HashSet<string>();
		readonly Dictionary<Material, Material> materialSwaps = new Dictionary<Material, Material>();
		UserTriggerDelegate userTrigger;
		int current = -1;
		float clipTime;

		public string CurrentClipName { get { return current >= 0 ? mAnimationClips[current].animationName : ""; } }
		public bool IsBoneHidden(string boneName) { return hiddenBones.Contains(boneName); }
		public string GetBoneTexture(string boneName) { string t; return boneTextureSwaps.TryGetValue(boneName, out t) ? t : null; }

		void Awake()
		{
			foreach (AnimationClipSM clip in mAnimationClips) states.Add(new AnimationStateSM { name = clip.animationName });
		}

		public AnimationStateSM this[int index] { get { return states[index]; } }
		public IEnumerator GetEnumerator() { return states.GetEnumerator(); }

		public int GetAnimationClipIndex(string animationName) { return Array.FindIndex(mAnimationClips, c => c.animationName == animationName); }

		public void Play(int animationClipIndex)
		{
			if (animationClipIndex < 0 || animationClipIndex >= mAnimationClips.Length) return;
			queued.Clear();
			current = animationClipIndex;
			clipTime = 0f;
			for (int i = 0; i < states.Count; i++) states[i].weight = i == current ? 1f : 0f;
		}

		public void Play(string animationName) { Play(GetAnimationClipIndex(animationName)); }
		/// <summary>
		/// Switches to the clip at once with no fade, unlike SmoothMoves, which blends from the old
		/// clip to the new one over a fade time.
		/// </summary>
		public void CrossFade(string animationName) { Play(animationName); }
		public void CrossFadeQueued(int animationClipIndex) { Queue(animationClipIndex); }
		public void CrossFadeQueued(string animationName) { Queue(GetAnimationClipIndex(animationName)); }
		public void PlayQueued(string animationName) { Queue(GetAnimationClipIndex(animationName)); }

		void Queue(int index)
		{
			if (index < 0) return;
			if (current < 0) Play(index);
			else queued.Enqueue(index);
		}

		public void Blend(int animationClipIndex, float targetWeight)
		{
			// The weight is set at once rather than moved toward the target over time as in
			// SmoothMoves, and it changes nothing, since this stub never poses the bones.
			if (animationClipIndex >= 0 && animationClipIndex < states.Count) states[animationClipIndex].weight = targetWeight;
		}

		public void RegisterUserTriggerDelegate(UserTriggerDelegate userTriggerDelegate) { userTrigger += userTriggerDelegate; }

		void Update()
		{
			if (current < 0) return;
			AnimationClipSM clip = mAnimationClips[current];
			float before = clipTime;
			clipTime += Time.deltaTime * states[current].speed;
			for (int i = 0; i < clip.triggerTags.Length; i++)
			{
				float at = clip.triggerTimes[i] * clip.length;
				if (before < at && clipTime >= at && userTrigger != null)
					userTrigger(new UserTriggerEvent { tag = clip.triggerTags[i], normalizedTime = clip.triggerTimes[i] });
			}
			if (clipTime < clip.length) return;
			if (queued.Count > 0)
			{
				int next = queued.Dequeue();
				current = next;
				clipTime = 0f;
				for (int i = 0; i < states.Count; i++) states[i].weight = i == current ? 1f : 0f;
			}
			else if (clip.loop) clipTime -= clip.length;
			else clipTime = clip.length;
		}

		Transform FindBone(Transform t, string boneName)
		{
			foreach (Transform child in t)
			{
				if (child.name == boneName) return child;
				Transform found = FindBone(child, boneName);
				if (found != null) return found;
			}
			return null;
		}

		public Transform GetBoneTransform(string boneName) { return FindBone(transform, boneName); }
		public Transform GetSpriteTransform(string boneName) { return FindBone(transform, boneName); }

		public void HideBone(string boneName, bool hide)
		{
			if (hide) hiddenBones.Add(boneName); else hiddenBones.Remove(boneName);
		}

		public void SwapTexture(string originalAtlasName, string originalTextureName, string newAtlasName, string newTextureName)
		{
			// The new atlas name is ignored and only the texture name is recorded, whereas
			// SmoothMoves replaces the texture drawn on the mesh.
			textureSwaps[originalAtlasName + "/" + originalTextureName] = newTextureName;
		}

		public void SwapBoneTexture(string boneName, string originalAtlasName, string originalTextureName, string newAtlasName, string newTextureName)
		{
			boneTextureSwaps[boneName] = newTextureName;
		}

		public void RestoreBoneTexture(string boneName) { boneTextureSwaps.Remove(boneName); }

		public void RestoreTextures()
		{
			textureSwaps.Clear();
			boneTextureSwaps.Clear();
		}

		public void SwapMaterial(Material fromMaterial, Material toMaterial) { materialSwaps[fromMaterial] = toMaterial; }
		/// <summary>
		/// blendingWeight is ignored and the colour is only recorded, whereas SmoothMoves blends
		/// the colour into the bone by that weight.
		/// </summary>
		public void SetBoneColor(string boneName, Color color, float blendingWeight) { boneColors[boneName] = color; }
	}
}
