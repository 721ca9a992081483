/*
 * A singleton that owns five EmittingEffect children and keeps one current, chosen by MagicColor.
 * It glides itself toward a target set by touches or Tap and drives the lens flare and spell light
 * from the current effect's speed. Start is guarded by isStarted, and activateEffect and
 * StopEmitting call it lazily, so they work even before Unity runs Start. Because the effects are
 * parented to this transform, they move with it. Touch handlers are attached while the component
 * is enabled.
 */
using UnityEngine;

public class MagicEffectsController : Singleton<MagicEffectsController>
{
    /// <summary>
    /// Depth passed to ScreenToWorldPoint when converting touch positions.
    /// </summary>
    public float zDepth;

    public Flare flarePrefabHighDetail;
    public Flare flarePrefabLowDetail;

    /// <summary>
    /// Brightness and light intensity are interpolated between Min and Max as speed goes from
    /// SpeedMin to SpeedMax.
    /// </summary>
    public float brightnessMin;
    public float brightnessSpeedMin;
    public float brightnessMax = 1.0f;
    public float brightnessSpeedMax = 10.0f;
    public float brightnessMultiplier = 1.0f;

    public float lightIntensityMin;
    public float lightIntensitySpeedMin;
    public float lightIntensityMax = 1.0f;
    public float lightIntensitySpeedMax = 10.0f;

    /// <summary>
    /// Stored in t and passed to StepTowardValue as 60*t.
    /// </summary>
    public float tapSpeed = 0.2f;
    public float dragSpeed = 0.4f;
    

    Vector3 followPos;
    private float t = 0.6f;
    

    // Effects
    public GameObject firePrefab, icePrefab, lifePrefab, electricityPrefab, ashPrefab;

    EmittingEffect currentEffect;
    EmittingEffect fire, ice, life, electricity, ash;

    LensFlare flare;
    FlareBrightnessNoise flareBrightness;

    LightIntensityNoise spellLightIntensity;

    bool isStarted = false;
    /// <summary>
    /// Until the first StartEmitting, Update leaves the flare and light values as Start set them.
    /// </summary>
    bool hasEmitted = false;

	// Use this for initialization
	void Start ()
    {
        if (!isStarted)
        {
            flare                  = transform.Find("Flare").gameObject.GetComponent<LensFlare>();
            flareBrightness        = transform.Find("Flare").gameObject.GetComponent<FlareBrightnessNoise>();

            spellLightIntensity    = Singleton<LightManager>.Instance.SpellLight.GetComponent<LightIntensityNoise>();
            spellLightIntensity.Intensity = 0.0f;

            // The flare stays hidden until StartEmitting.
            flare.gameObject.SetActive(false);
            
            if (SingletonPersistent<Performance>.Instance.settings.magicLensFlairHighDetail)
            {                
                flare.flare = flarePrefabHighDetail;
            }
            else
            {                
                flare.flare = flarePrefabLowDetail;
            }

            // Each effect is created, parented here with unit local scale, and stopped, so nothing
            // emits until asked.
            fire       = Singleton<GameManager>.Instance.InstantiateDynamic(firePrefab).GetComponent<EmittingEffect>();
            fire.transform.parent = transform;
            fire.transform.localScale = Vector3.one;
            fire.StopEmitting();

            ice        = Singleton<GameManager>.Instance.InstantiateDynamic(icePrefab).GetComponent<EmittingEffect>();
            ice.transform.parent = transform;
            ice.transform.localScale = Vector3.one;
            ice.StopEmitting();
            
            life        = Singleton<GameManager>.Instance.InstantiateDynamic(lifePrefab).GetComponent<EmittingEffect>();
            life.transform.parent = transform;
            life.transform.localScale = Vector3.one;
            life.StopEmitting();

            electricity = Singleton<GameManager>.Instance.InstantiateDynamic(electricityPrefab).GetComponent<EmittingEffect>();
            electricity.transform.parent = transform;
            electricity.transform.localScale = Vector3.one;
            electricity.StopEmitting();

            ash         = Singleton<GameManager>.Instance.InstantiateDynamic(ashPrefab).GetComponent<EmittingEffect>();
            ash.transform.parent = transform;
            ash.transform.localScale = Vector3.one;
            ash.StopEmitting();                               

            currentEffect = fire;            

            isStarted = true;
        }
	}



    /// <summary>
    /// Switches the current effect and stops the previous one if it was emitting. It does not start
    /// the new effect; StartEmitting does that. An unlisted color keeps the current effect but
    /// still recolors the flare.
    /// </summary>
    public void activateEffect(MagicColor color)
    {
        if (!isStarted) Start();

        EmittingEffect lastEffect = currentEffect;

        if (color == MagicColor.Red)
        {
            currentEffect = fire;
            brightnessMultiplier = 1.0f;
        }
        else if (color == MagicColor.Blue)
        {
            currentEffect = ice;
            // Ice gets a 20% flare-brightness boost in Update.
            brightnessMultiplier = 1.2f;
        }
        else if (color == MagicColor.Green)
        {
            currentEffect = life;
            brightnessMultiplier = 1.0f;
        }
        else if (color == MagicColor.Yellow)
        {
            currentEffect = electricity;
            brightnessMultiplier = 1.0f;
        }
        else if (color == MagicColor.Gray)
        {
            currentEffect = ash;
            brightnessMultiplier = 1.0f;
        }

        flare.color = MultiplyColor(1.0f, Constants.Instance.GetMagicColor(color));

        if (lastEffect != currentEffect && lastEffect.emitting)
        {            
            lastEffect.StopEmitting();       

            
        }
    }

    /// <summary>
    /// Requires Start to have run, since currentEffect and flare are assigned there.
    /// </summary>
    public void StartEmitting()
    {
        hasEmitted = true;
        currentEffect.StartEmitting();
        flare.gameObject.SetActive(true);

        
    }

    public void StopEmitting()
    {
        if (!isStarted) Start();

        if (currentEffect != null)            
            currentEffect.StopEmitting();

        flare.gameObject.SetActive(false);
    }

    void OnEnable()
    {        
        EasyTouch.On_TouchStart += OnTouchStart;
        EasyTouch.On_Drag += OnDrag;    
    }

    void OnDisable()
    {
        EasyTouch.On_TouchStart -= OnTouchStart;
        EasyTouch.On_Drag -= OnDrag;    
    }

    /// <summary>
    /// Removing a handler that is not attached leaves a C# event unchanged, so unsubscribing here
    /// after OnDisable is harmless.
    /// </summary>
    void OnDestroy()
    {
        EasyTouch.On_TouchStart -= OnTouchStart;
        EasyTouch.On_Drag -= OnDrag;   
    }
    
    void OnTouchStart(Gesture gesture) 
    {
        // When idle, it jumps straight to the touch so the next stroke does not glide in from the
        // last spot.
        if (!currentEffect.emitting)
        {
            followPos = Camera.main.ScreenToWorldPoint(new Vector3(gesture.position.x, gesture.position.y, zDepth));
            transform.position = followPos;
        }
    }

    /// <summary>
    /// Sets a target with tapSpeed instead of the drag rate.
    /// </summary>
    public void Tap(Vector3 p)
    {
        followPos = p;
        t = tapSpeed;
    }

    void OnDrag(Gesture gesture) 
    {
        followPos = Camera.main.ScreenToWorldPoint(new Vector3(gesture.position.x, gesture.position.y, zDepth));
        t = dragSpeed;
    }


	void Update ()
    {
        transform.position = StepTowardValue(transform.position, followPos, 60.0f * t, Time.deltaTime);

        float speed = currentEffect.speed;
        // Speed is mapped to 0..1. With SpeedMin 0 and SpeedMax 10, a speed of 5 gives weight 0.5,
        // and brightness is the average of min and max.
        float weight = Mathf.Clamp((speed - brightnessSpeedMin)/(brightnessSpeedMax-brightnessSpeedMin), 0, 1); 
        float lightWeight = Mathf.Clamp((speed - lightIntensitySpeedMin)/(lightIntensitySpeedMax-lightIntensitySpeedMin), 0, 1);
        float brightness     = weight * brightnessMax + (1.0f - weight) * brightnessMin;
        float lightIntensity = lightWeight * lightIntensityMax + (1.0f - lightWeight) * lightIntensityMin;        

        if (currentEffect.emitting)
        {
            flareBrightness.intensity = brightness * brightnessMultiplier;
            spellLightIntensity.Intensity = lightIntensity;
        }
        else if (hasEmitted)
        {
            spellLightIntensity.Intensity = lightIntensityMin;
            flareBrightness.intensity = brightnessMin;            
        }
        
	}
}
