/*
 * Builds a child tk2d sprite from the assigned texture, enlarges it on screens narrower than a
 * required aspect, and replaces its material's shader. Start creates the sprite only if none
 * exists yet. When no texture is set, CreateSprite returns early and Sprite stays null, so
 * GetMaterial can only be called after a sprite has been built.
 */
using UnityEngine;

public class BackgroundSprite : MonoBehaviourBase {

	public Texture2D texture;
	public Shader shader;
    private tk2dSprite sprite;

	public float spriteScale = 80;

    public tk2dSprite Sprite
    {
        get { return sprite; }
    }

    // Use this for initialization
    public void Start ()
    {
        if (sprite == null)
        {
            CreateSprite();
        }
    }
		
	public void CreateSprite()
	{
		if (texture == null) {
			return;
		}
		Rect rect = new Rect (0, 0, texture.width, texture.height);
		// The rect center is used as the anchor, so the sprite is centered on this object once it
		// is parented at local zero.
		var go = tk2dSprite.CreateFromTexture (texture, tk2dSpriteCollectionSize.Explicit (1, 640), rect, rect.center);
		go.name = "bg";
		// Parenting first and then resetting the local transform puts the sprite exactly on this
		// object, whatever the parent's own transform is.
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
        sprite = go.GetComponent<tk2dSprite>();

		float screenAspectScale = this.GetScreenAspectScale();
		float spriteScaleTotal = spriteScale * screenAspectScale;
		sprite.scale = new Vector3 (spriteScaleTotal, spriteScaleTotal, 1);

		GetMaterial ().shader = shader;
	}

	public Material GetMaterial() {
		return sprite.GetCurrentSpriteDef ().material;
	}

	private float GetScreenAspectScale() {
		Camera camera = Camera.main;
		var pixelRect = camera.pixelRect;
		float width = pixelRect.width;
		float height = pixelRect.height;
		float screenAspect = width / height;
		float reqAspect = Constants.Instance.minimumScreenAspectWidth / Constants.Instance.minimumScreenAspectHeight;
		// Example: a required aspect of 1.333 on a 1.6 screen gives 0.833, which is clamped to 1
		// so the sprite is never shrunk. On a 1.0 screen it gives 1.333, enlarging the sprite by a
		// third.
		float scale = reqAspect / screenAspect;
		return Mathf.Max (scale, 1);
	}
}
