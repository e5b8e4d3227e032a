/*
 * Shows a number that floats up, fades, and then returns to the pool it came from. Go sets the
 * text and position and starts CR_RiseAndFade. That coroutine waits 0.25 s, rises 20 units at
 * c_riseSpeed per unit of TickManager.deltaTime, then keeps rising while alpha falls from 1 to 0
 * at c_alphaSpeed before releasing the object.
 */
using UnityEngine;
using System.Collections;

public class MessageRise : MonoBehaviour 
{
	private const float c_riseSpeed = 40.0f;
	private const float c_alphaSpeed = 1f;

	UILabel m_label;

	GameObjectPoolManager m_pool;
	GameObjectPoolObject m_gopo;

	void Start()
	{
	}

	/// <summary>
	/// Components are fetched lazily on first use, because Start does not fetch them.
	/// </summary>
	void Init()
	{
		m_label = GetComponent<UILabel>();
		m_gopo = GetComponent<GameObjectPoolObject>();
	}

	void Update()
	{
	}

	public void UseAsDebug( string msg )
	{
		if ( m_label == null )
		{
			Init();
		}
		// A debug label has no pool and never starts the coroutine that would release it.
		m_pool = null;

		m_label.text = msg;
		m_label.color = Color.white;
	}

	public void Go( int amount, Vector2 pos, GameObjectPoolManager pool )
	{
		if ( m_label == null )
		{
			Init();
		}
		m_pool = pool;

		m_label.text = amount.ToString();
		transform.localPosition = BridafenGameBoard.s_gameBoard.FixedToWorld( pos, -2.0f );

		StartCoroutine(CR_RiseAndFade());
	}

	IEnumerator CR_RiseAndFade()
	{
		float alpha = 1;
		Color c = m_label.color;
		c.a = alpha;
		m_label.color = c;

		yield return new WaitForSeconds(0.25f);

		float rise = 0.0f;
		float y = transform.localPosition.y;
		Vector3 pos = transform.localPosition;
		// rise counts down from zero, so y - rise grows. This phase ends once the label is 20
		// units above its start.
		while ( rise > -20.0f )
		{
			rise -= TickManager.deltaTime * c_riseSpeed;
			pos.y = y - rise;
			transform.localPosition = pos;
			yield return null;
		}

		while ( alpha > 0 )
		{
			rise -= TickManager.deltaTime * c_riseSpeed;
			alpha -= TickManager.deltaTime * c_alphaSpeed;
			// Clamped so the last frame sets alpha to exactly zero.
			if ( alpha < 0.0f )
			{
				alpha = 0.0f;
			}
			c.a = alpha;
			m_label.color = c;
			pos.y = y - rise;
			transform.localPosition = pos;
			yield return null;
		}

		m_pool.ReleaseObject( m_gopo );
	}
}
