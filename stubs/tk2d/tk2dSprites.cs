// Stand-in for 2D Toolkit's sprite classes. Art is blank: a sprite keeps only what the game sets
// and reads back (its sprite's name, colour and scale); a collection holds named definitions with
// placeholder uvs; an animated sprite keeps its clip and reports it complete after the clip's length.
using System;
using UnityEngine;

public class tk2dSystem : ScriptableObject
{
	/// <summary>The sprite resolution the game asked for ("2x").</summary>
	public static string CurrentPlatform { get; set; } = "";
}

public class tk2dSpriteDefinition
{
	public string name;
	/// <summary>Placeholder corners of the sprite in the atlas.</summary>
	public Vector2[] uvs = { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
	public Material material;
	public Material materialInst;
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
	public Material[] materialInsts = new Material[0];

	/// <summary>The platform's variant of the collection; here the collection itself.</summary>
	public tk2dSpriteCollectionData inst { get { return this; } }

	/// <summary>The index of the named sprite; 0 when there is none.</summary>
	public int GetSpriteIdByName(string name)
	{
		int id = Array.FindIndex(spriteDefinitions, d => d.name == name);
		return id < 0 ? 0 : id;
	}
}

public class tk2dBaseSprite : MonoBehaviour
{
	public tk2dSpriteCollectionData collection;
	int id;

	public Color color { get; set; } = Color.white;
	public Vector3 scale { get; set; } = Vector3.one;
	public bool FlipY { get; set; }
	public tk2dSpriteCollectionData Collection { get { return collection; } }
	public int spriteId { get { return id; } set { id = value; } }

	public tk2dSpriteDefinition CurrentSprite
	{
		get { return collection != null && id < collection.spriteDefinitions.Length ? collection.spriteDefinitions[id] : null; }
	}

	public tk2dSpriteDefinition GetCurrentSpriteDef() { return CurrentSprite; }

	/// <summary>The sprite's name, for printing; "" without a collection.</summary>
	public string SpriteName { get { tk2dSpriteDefinition d = CurrentSprite; return d != null ? d.name : ""; } }

	public int GetSpriteIdByName(string name) { return collection != null ? collection.GetSpriteIdByName(name) : 0; }
	public void SetSprite(int newSpriteId) { id = newSpriteId; }
	public void SetSprite(string spriteName) { id = GetSpriteIdByName(spriteName); }
}

public class tk2dSprite : tk2dBaseSprite
{
	/// <summary>A sprite of the whole texture in a collection of its own, with its own material.</summary>
	public static GameObject CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
	{
		GameObject go = new GameObject("Sprite");
		tk2dSpriteCollectionData data = go.AddComponent<tk2dSpriteCollectionData>();
		Material material = new Material((Shader)null) { mainTexture = texture };
		data.materialInsts = new[] { material };
		data.spriteDefinitions = new[] { new tk2dSpriteDefinition { name = texture != null ? texture.name : "", material = material, materialInst = material } };
		go.AddComponent<tk2dSprite>().collection = data;
		return go;
	}
}

public class tk2dSpriteAnimationClip
{
	public string name;
	public float length = 0.5f;
}

public class tk2dAnimatedSprite : tk2dSprite
{
	public delegate void AnimationCompleteDelegate(tk2dAnimatedSprite sprite, int clipId);

	public AnimationCompleteDelegate animationCompleteDelegate;
	/// <summary>The clips the sprite's animation holds; the first plays by default.</summary>
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];
	public int clipId;
	public bool playAutomatically = true;
	float clipTime;
	bool playing;

	public tk2dSpriteAnimationClip CurrentClip { get { return clipId >= 0 && clipId < clips.Length ? clips[clipId] : null; } }

	/// <summary>Plays its clip once the sprite starts; a pooled sprite handed out again does not replay it.</summary>
	void Start()
	{
		if (playAutomatically && !playing) Play(clipId);
	}

	public int GetClipIdByName(string name) { return Array.FindIndex(clips, c => c.name == name); }
	public tk2dSpriteAnimationClip GetClipByName(string name) { int i = GetClipIdByName(name); return i < 0 ? null : clips[i]; }

	public void Play(int id) { clipId = id; clipTime = 0f; playing = true; }
	public void Play(string name) { Play(GetClipIdByName(name)); }
	public void Play(tk2dSpriteAnimationClip clip, float clipStartTime) { Play(Array.IndexOf(clips, clip)); clipTime = clipStartTime; }
	public void Stop() { playing = false; }

	void Update()
	{
		if (!playing) return;
		clipTime += Time.deltaTime;
		tk2dSpriteAnimationClip clip = CurrentClip;
		if (clip != null && clipTime >= clip.length)
		{
			playing = false;
			animationCompleteDelegate?.Invoke(this, clipId);
		}
	}
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimationClip DefaultClip = new tk2dSpriteAnimationClip { name = "Default" };
	public System.Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
	float clipTime;
	bool playing;

	public tk2dBaseSprite Sprite { get { return GetComponent<tk2dBaseSprite>(); } }

	public void Play() { clipTime = 0f; playing = true; }
	public void Stop() { playing = false; }

	void Update()
	{
		if (!playing) return;
		clipTime += Time.deltaTime;
		if (clipTime < DefaultClip.length) return;
		playing = false;
		AnimationCompleted?.Invoke(this, DefaultClip);
	}
}

public class tk2dSpriteCollection : MonoBehaviour
{
	public tk2dSpriteCollectionData spriteCollection;
}

public class tk2dSpriteCollectionSize
{
	public float orthoSize = 1f;
	public float targetHeight = 640f;

	public static tk2dSpriteCollectionSize Explicit(float orthoSize, float targetHeight)
	{
		return new tk2dSpriteCollectionSize { orthoSize = orthoSize, targetHeight = targetHeight };
	}
}

public class tk2dBatchedSprite
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
	public Color color = Color.white;
	public Vector3 baseScale = Vector3.one;
	public Matrix4x4 relativeMatrix = Matrix4x4.identity;
}

/// <summary>Holds the sprites it batches; nothing is drawn.</summary>
public class tk2dStaticSpriteBatcher : MonoBehaviour
{
	[System.Flags]
	public enum Flags { None = 0, GenerateCollider = 1, FlattenDepth = 2 }

	public tk2dBatchedSprite[] batchedSprites = new tk2dBatchedSprite[0];
	Flags flags;
	public bool IsBuilt { get; private set; }

	public void SetFlag(Flags mask, bool value) { flags = value ? flags | mask : flags & ~mask; }
	public void Build() { IsBuilt = true; }
}
