/*
 * Pulses an object's scale, and optionally a second transform's, around a stored base scale using
 * a sine wave. The amplitude decays toward an end value while the pulse runs for a set number of
 * half-waves; a negative count pulses until Stop is called. Throb starts a pulse and enables the
 * component, while Stop and the idle branch of Update restore the base scales. Base scales are
 * read lazily in Init from the current localScale.
 */
using UnityEngine;

public class ObjectThrob : MonoBehaviour {

  public int m_throbCount;
  public float m_throbSpeed;
  public float m_throbScale;
  public float m_throbEndScale;
  public float m_throbDegradeSpeed;
  public Transform m_otherObject;

  private Vector3 m_baseScale;
  private Vector3 m_otherBaseScale;
  private float m_throbInc;
  private float m_prevMul;
  private float m_currentThrobScale;
  private bool m_initialized = false;

  public ObjectThrob()
  {
  }

  /// <summary>
  /// Init runs first so that a valid base exists to restore; clearing the flag afterwards makes the
  /// next Update or Stop read localScale again as the new base.
  /// </summary>
  void OnDisable()
  {
    if (m_initialized == false)
    {
      Init();
    }
    transform.localScale = m_baseScale;
    m_currentThrobScale = m_throbScale;
    m_initialized = false;
  }

  void Init()
  {
    m_baseScale = transform.localScale;
    m_currentThrobScale = m_throbScale;
    m_initialized = true;
    if (m_otherObject)
    {
      m_otherBaseScale = m_otherObject.localScale;
    }
  }

  /// <summary>
  /// Overrides the captured base until the next Init, which runs at Start or after OnDisable and
  /// replaces it with the current localScale.
  /// </summary>
  public void SetBaseScale(Vector3 scale)
  {
    m_baseScale = scale;
  }

  public void Stop()
  {
    if (m_initialized == false)
    {
      Init();
    }
    transform.localScale = m_baseScale;
    m_currentThrobScale = m_throbScale;
    m_throbCount = 0;
    if (m_otherObject)
    {
      m_otherObject.localScale = m_otherBaseScale;
    }
    enabled = false;
  }

  public void Throb(float deltaScale, int numTimes, float speed)
  {
    m_throbScale = deltaScale;
    m_throbCount = numTimes;
    m_throbSpeed = speed;
    m_currentThrobScale = m_throbScale;
    m_throbInc = 0.0f;
    // With both the phase and the previous sample at zero, the first frame counts no crossing.
    m_prevMul = 0.0f;

    enabled = true;
  }

  void Start()
  {
    Init();
  }

  void Update()
  {
    if (m_initialized == false)
    {
      Init();
    }
    if (m_throbCount != 0)
    {
      float thrMul = Mathf.Sin(m_throbInc);
      // Each change of sign in the sine, one every pi of phase, uses up one count, so numTimes 2
      // gives one full swell and shrink.
      if ((thrMul >= 0.0f && m_prevMul < 0.0f) || (thrMul < 0.0f && m_prevMul >= 0.0f))
      {
        if (m_throbCount > 0)
          m_throbCount--;
      }
      if (m_throbCount == 0)
      {
        transform.localScale = m_baseScale;
        if (m_otherObject)
        {
          m_otherObject.localScale = m_otherBaseScale;
        }
      }
      else
      {
        m_prevMul = thrMul;
        // With an amplitude of 0.2 at the peak of the sine, the scale becomes 1.2 times the base;
        // z is always forced to 1.
        thrMul = 1.0f + thrMul * m_currentThrobScale;
        Vector3 scale = m_baseScale * thrMul;
        scale.z = 1.0f;
        transform.localScale = scale;
        if (m_otherObject)
        {
          scale = m_otherBaseScale * thrMul;
          scale.z = 1.0f;
          m_otherObject.localScale = scale;
        }

        // Speed is in radians per 60th of a second: 0.1 gives 6 radians a second, so a half-wave
        // takes about 0.52 seconds.
        m_throbInc += m_throbSpeed * 60.0f * Time.deltaTime;
      }
      // The amplitude falls by the decay speed per 60th of a second but never below
      // m_throbEndScale.
      m_currentThrobScale -= m_throbDegradeSpeed * 60.0f * Time.deltaTime;
      if (m_currentThrobScale < m_throbEndScale)
      {
        m_currentThrobScale = m_throbEndScale;
      }
    }
    else
    {
      transform.localScale = m_baseScale;
      if (m_otherObject)
      {
        m_otherObject.localScale = m_otherBaseScale;
      }
    }
  }
}
