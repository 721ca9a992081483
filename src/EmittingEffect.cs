using UnityEngine;

/// <summary>
///  A MonoBehaviour that has a notion of `emitting', which
///  may used for 2 purpose : stopping for simulation as well as stoping
///  effects
/// </summary>
public class EmittingEffect : MonoBehaviourBase, ISpeed
{
  public GameObject swooshAudioPrefab;
  private SwooshAudio swooshAudio;

  private float resolution;

  private bool emit = true;

  /// <summary>
  /// Returns true if the emission resolution allows emitting on this update.
  /// </summary>
  private float resAccumulator = 1f;
  /// <summary>
  /// Accumulates the resolution each call and allows an emit whenever it reaches 1. At 0.5, every
  /// second call emits; at 1 or more, every call does.
  /// </summary>
  protected bool DoEmitThisUpdate()
  {
    resAccumulator += resolution;
    if (resAccumulator >= 1f)
    {
      resAccumulator -= 1f;
      return true;
    }
    return false;
  }

  public virtual float speed { get { return 0f; } }
  
  public virtual void StartEmitting()
  {
    emit = true;
    if (swooshAudio == null && swooshAudioPrefab != null)
    {
      // The swoosh object is created lazily on the first start and reused afterwards.
      swooshAudio = Singleton<GameManager>.Instance.
                          InstantiateDynamic(swooshAudioPrefab).
                          GetComponent<SwooshAudio>();
      swooshAudio.transform.SetParentWithNoTransform(transform);
    }
    if (swooshAudio != null)
      swooshAudio.Play();

    // The resolution is re-read on every start, so changes to the settings take effect at the next
    // emission.
    resolution = SingletonPersistent<Performance>.Instance.settings.magicEffectRes;
  }

  public virtual void StopEmitting()
  {
    emit = false;

    if (swooshAudio != null)
      swooshAudio.Stop();
}

  public virtual bool emitting { get { return emit; } }
}
