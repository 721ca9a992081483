/*
 * Flies an effect along a quadratic Bézier curve from begin to end over shootTime, curving toward
 * a random height. On arrival it stops the effect and raises OnHitTarget with the arrival
 * direction scaled to length 100.
 */
using UnityEngine;

public class ShootEffect : MonoBehaviourBase
{
    public delegate void HitTarget(Vector3 vel);
    public event HitTarget OnHitTarget;

    public Transform begin;
    public Transform end;
    public GameObject effectPrefab;

    float height;
    bool shooting;

    EmittingEffect effect;
    Transform effectTransform;
    
    public float maxHeight = 10.0f;
    public float shootTime = 1.0f;

    float time;

    public bool Shooting
    {
        get
        {
            return shooting;
        }
    }

    // Use this for initialization
    void Start ()
    {
        GameObject effectGO = (GameObject)GameObject.Instantiate(effectPrefab);
        effectGO.transform.parent = transform;
        effect = effectGO.GetComponent<EmittingEffect>();
        effectTransform = effectGO.transform;
        effect.StopEmitting();
    }

    public void Shoot()
    {
        shooting = true;
        
        effectTransform.position = begin.position;

        effect.StartEmitting();

        // Uniform in [-maxHeight, maxHeight), so the arc can bend up or down.
        height = 2.0f * maxHeight * (Random.value - 0.5f);
        time = 0.0f;
    }

    // Update is called once per frame
    public void Update ()
    {  
        if (shooting)
        {
            time += Time.deltaTime;

            Vector3 p1 = begin.position;
            Vector3 p2 = end.position;
            // The control point is the midpoint raised by height. The endpoints are read every
            // frame, so moving transforms are tracked.
            Vector3 p3 = (p1 + p2) * 0.5f + new Vector3 (0, height, 0);

            // Clamping makes t reach exactly 1.0, which the equality test below relies on.
            float t = Mathf.Clamp(time / shootTime, 0, 1);
            effectTransform.position = (1-t)*(1-t) * p1 + 2*(1-t)*t * p3 + t*t * p2;

            if (t == 1.0f)
            {
                effect.StopEmitting();   
                shooting = false;

                // At t = 1 the curve's derivative reduces to 2*(p2-p3), the direction from the
                // control point to the end.
                Vector3 dif = (2*(1-t) * (p3 - p1) + 2*t * (p2 - p3));                
                dif = dif.normalized;

                dif *= 100.0f;

                
                // With no subscribers, the event is null and is skipped.
                if (OnHitTarget != null)
                    OnHitTarget(dif);
            }
        }
    }
}
