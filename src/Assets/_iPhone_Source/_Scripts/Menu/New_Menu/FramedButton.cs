/*
 * Runs a round menu button that sprays particles at random points on a ring around m_buttonCenter:
 * a random-rate trickle while hovered and a burst of m_numOnPress on press. Setup stores the
 * normal and darkened background colours that EnableButton swaps between, so it must run first.
 */
using UnityEngine;

public class FramedButton : MonoBehaviour 
{
	private Color m_darkColor = new Color(0.4f, 0.4f, 0.4f, 1f);

	private bool m_enabled = true;

	public Transform m_buttonCenter;
	
	public ParticleSystem m_particleSystem;
	
	public UISprite m_bgSprite;
	
	public UISprite m_ringSprite;
	
	public UISprite m_iconSprite;
	
	public float m_radius;
	
	public float m_particleSize = 64.0f;
	

	public float m_emissionRateMin = 0.0f;
	public float m_emissionRateMax;
	private float m_emissionRate;

	public int m_numOnPress = 100;

	public UIButtonMessage m_message;

	private Color m_bgColor;
	private Color m_darkBgColor;

	private float m_lastEmitTime;

	void Start()
	{
		m_emissionRate = 0;
	}

	public void EnableButton(bool enable)
	{
		m_message = this.GetComponent<UIButtonMessage>();

		if(enable) 
		{
			m_enabled = true;

			m_ringSprite.color = Color.white;
			m_bgSprite.color = m_bgColor;
			m_iconSprite.color = Color.white;

			m_message.enabled = true;

		}
		else 
		{
			m_enabled = false;

			m_emissionRate = 0;

			m_ringSprite.color = m_darkColor;
			m_bgSprite.color = m_darkBgColor;
			m_iconSprite.color = m_darkColor;

			m_message.enabled = false;
		}
	}
	
	/// <summary>
	/// Takes a uniform random angle in [0, 2π) and returns the point at that angle on a circle of
	/// radius m_radius in the XY plane, with z of 0.
	/// </summary>
	Vector3 RandomPointOnCircle(float radius)
	{
	    float angle = UnityEngine.Random.Range(0.0f, Mathf.PI * 2);
	    float x = m_radius * Mathf.Cos(angle);
	    float y = m_radius * Mathf.Sin(angle);
	
	    return new Vector3(x, y, 0);
	}
	
	public void Setup(Color bgColor, string messageName, string spritename)
	{
		m_iconSprite.spriteName = spritename;
		m_bgSprite.color = bgColor;
		m_bgColor = bgColor;
		// Multiplying also scales alpha, so alpha is reset to 1 afterwards; e.g. (1, 0.5, 0, 1)
		// becomes (0.4, 0.2, 0, 1).
		m_darkBgColor = bgColor * 0.4f;
		m_darkBgColor.a = 1.0f;
	}
	
	protected virtual void Update()
	{
		float timePassed = Time.time - m_lastEmitTime;
		// Particles owed since the last emission; e.g. a rate of 20 per second after 0.1 s gives
		// 2. The timer is reset only once at least one particle is due, so short frames add up
		// instead of each rounding down to zero.
		int numToEmit = Mathf.RoundToInt(m_emissionRate * timePassed);
		
		if(numToEmit > 0) 
		{
			m_lastEmitTime = Time.time;
			
			m_emissionRate = UnityEngine.Random.Range(m_emissionRateMin, m_emissionRateMax);
		}

		EmitParticles(numToEmit);
	}

	private void EmitParticles(int numToEmit)
	{
		for(int i = 0; i < numToEmit; i++)
		{
			Vector3 pos = RandomPointOnCircle(m_radius);
			
			pos += m_buttonCenter.transform.position;
			
			m_particleSystem.Emit(pos, Vector3.zero, m_particleSize, 0.7f, new Color32(255, 255, 255, 255));
		}
	}
	
	/// <summary>
	/// Emits a burst on every press callback, whether isPressed is true or false.
	/// </summary>
	private void OnPress(bool isPressed)
	{
		if(m_enabled) 
		{
			EmitParticles(m_numOnPress);
		}
	}
	
	private void OnHover(bool isOver)
	{
		if(isOver && m_enabled) 
		{
			m_lastEmitTime = Time.time;
			
			m_emissionRate = UnityEngine.Random.Range(m_emissionRateMin, m_emissionRateMax);
		}
		else
		{
			m_emissionRate = 0;
		}
	}

}
