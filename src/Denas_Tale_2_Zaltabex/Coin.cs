/*
 * Drives a dropped coin through a small state machine: it is ejected, slows to a stop, then flies
 * to the player's money display, or, if tapped, is collected at once. SpawnCoin sets the starting
 * state, and UpdateTick must be called every tick to run the current state's handler. It then
 * copies m_currPos into the transform and depth sort. The game board's CoinCollected credits the
 * coin and its FreeCoin releases it. Sitting coins count down and then blink out, either being
 * collected in early tutorial steps or freed.
 */
using UnityEngine;

public class Coin : MonoBehaviour 
{
	const float c_coinYShiftSpeed = 140f;
	const float c_coinCloseEnough = 80f;
	const float c_fadeSpeed = 10f;
	const float c_coinUiCloseEnough = 0.2f;
	const float c_collectSpeed = 180f;
	const float c_accell = 400f;	//Accellerate so it doesn't gradually move to a stop, but speeds up into it's entering the inventory
	

	/// <summary>
	/// Seconds a coin sits before fading starts, counted with TickManager.deltaTime.
	/// </summary>
	static float s_stateCounterDefaultStartTime = 30f;
	static float s_timeThatIndicatesSittingAWhile = 5f; //amound of time for sitting

	public int		m_value;
	public Vector2	m_currPos; //2D position of coin
	Vector2 m_flyDir;

	float m_speed;

	IMAnimatedSprite m_animSprite;

	int m_playerIndex;
	
	enum BehaviorState
	{
		kIdle,
		kEjecting,
		kSitting,
		kFading,
		kCollecting,
		kAutoCollecting
	}

	BehaviorState m_state;

	bool m_initialized = false;
	float m_stateCounter;

	float m_fadePos = 0f;

	/// <summary>
	/// Guarded so both Start and SpawnCoin can call it while the sprite setup runs only once.
	/// </summary>
	void Init()
	{
		if (m_initialized)
			return;
		m_initialized = true;

		m_animSprite = gameObject.AddComponent<IMAnimatedSprite>();

		if (m_animSprite == null)
		{
			m_animSprite = gameObject.AddComponent<IMAnimatedSprite>();
		}
		
		m_animSprite.color = Color.white;
		
	}
	void Start()
	{
		Init();
	}

	public void SpawnCoin( Vector2 position, int value, int playerIndex=0 )
	{
		Init();
		m_playerIndex = playerIndex;
		m_animSprite.PlayAnim( BridafenGlobalVariables.s_globalVariables.GetCoinAnimData(), FixedPoint.One );
		m_animSprite.AutoSort = true;

		// Points downward with a random x in [-1, 1], then normalized; x = 1 gives about (0.707,
		// -0.707), and the spawn point is offset 5 units along it.
		Vector2 flyDir = -Vector2.up;
		flyDir.x = UnityEngine.Random.Range( -1f, 1f );
		flyDir.Normalize();
		Vector2 spawnPosition = position + flyDir * 5f;

		m_currPos = spawnPosition;
		m_flyDir = flyDir;
		// The int overload excludes the upper bound, so the speed is 140 to 179.
		m_speed = UnityEngine.Random.Range( 140, 180 );
		m_animSprite.color = Color.white;


		m_value = value;
		m_state = BehaviorState.kEjecting;
	}
	
	void Ejecting()
	{
		// Losing 400 per second, a start speed of 140 to 179 reaches zero in about 0.35 to 0.45 s.
		m_speed -= c_accell * TickManager.deltaTime;
		
		
		
			bool eject = false;
			// While the sprite overlaps something, the coin is pushed down at 140 per second and
			// auto collection waits until it is clear.
			if ( m_animSprite.m_hasCollision && m_animSprite.m_collisionsAlt.Count > 0  )
			{
				eject = true;
				m_currPos.y -= c_coinYShiftSpeed * TickManager.deltaTime;
			}
			
			if ( m_speed <= 0f )
			{
				m_speed = 0f;
				if ( !eject )
				{
					StartAutoCollecting();
				}
			}
			else
			{
				m_currPos += m_flyDir * m_speed * TickManager.deltaTime;
			}
	}


	void TestTouch()
	{
		if ( Input.GetMouseButton(0) )
		{
			Vector2 screenToPos = BridafenGameBoard.s_gameBoard.MouseToWorld();
			// A press within 80 board units of the coin collects it.
			if ( Vector2.Distance( screenToPos, m_currPos ) < c_coinCloseEnough )
			{
				BridafenGameBoard.s_gameBoard.CoinCollected( this, m_playerIndex );
				StartCollecting();
				BridafenGameBoard.s_gameBoard.m_collectingCoin = true;
			}
		}

		if ( Input.GetMouseButtonUp(0) )
		{
		}
	}

	void StartSitting()
	{
		m_state = BehaviorState.kSitting;
		m_stateCounter = s_stateCounterDefaultStartTime;
	}
	
	void Sitting()
	{
		m_stateCounter -= TickManager.deltaTime;
		
		if ( m_stateCounter <= 0f )
		{
			StartFade();
		}
	}

	void StartFade()
	{
		m_state = BehaviorState.kFading;
	}

	public bool CoinHasBeenSittingForAWhile()
	{
		// With the defaults this is true once the counter drops to 30 − 5 = 25, meaning after 5
		// seconds of sitting.
		return m_state == BehaviorState.kSitting && m_stateCounter <= s_stateCounterDefaultStartTime - s_timeThatIndicatesSittingAWhile;
	}

	void Fading()
	{
		m_fadePos += TickManager.deltaTime * c_fadeSpeed;
		
		// The phase grows at 10 rad/s, and alpha = (cos + 1) / 2 swings from 1 to 0 and back, so
		// the coin blinks. It stops after 6·2π ≈ 37.7 rad, which is six blinks in about 3.8 s.
		float alpha = ( Mathf.Cos( m_fadePos ) + 1f )*0.5f;
		if ( m_fadePos > 6f*Mathf.PI * 2f )
		{
			// Before tutorial step 3, a coin that fades out is credited instead of discarded.
			if ( BridafenGlobalVariables.s_globalVariables.TutorialStep < 3 )
			{
				BridafenGameBoard.s_gameBoard.CoinCollected( this, m_playerIndex );
				StartCollecting();
			}
			else
			{
				alpha = 0f;
				m_state = BehaviorState.kIdle;
				m_animSprite.AutoSort = false;

				BridafenGameBoard.s_gameBoard.FreeCoin( this );
			}
		}
		else
		{
			Color c = m_animSprite.color;
			c.a = alpha;
			m_animSprite.color = c;
		}
	}

	void StartAutoCollecting()
	{
		m_state = BehaviorState.kAutoCollecting;
		m_speed = c_collectSpeed;
		// Credited when the flight starts, not when it arrives.
		BridafenGameBoard.s_gameBoard.CoinCollected( this, m_playerIndex );
	}
	void AutoCollecting()
	{
		int uiIndex = BridafenGameboardUi.Singleton().GetUIIndex(m_playerIndex);
		
		// Arrival is checked between world-space transform positions against 0.2, while movement
		// below is applied to the board-space m_currPos.
		if ( Vector2.Distance( BridafenGameboardUi.Singleton().m_moneyThrob[uiIndex].transform.position , m_animSprite.transform.position ) <= c_coinUiCloseEnough )
		{
			FreeCoin();
		}
		else
		{
			Vector2 dir = BridafenGameboardUi.Singleton().m_moneyThrob[uiIndex].transform.position - m_animSprite.transform.position;
			dir.Normalize();
			
			m_speed += c_accell * TickManager.deltaTime;
			
			m_currPos += dir * m_speed  * TickManager.deltaTime;
		}
	}
	
	
	void StartCollecting()
	{
		m_state = BehaviorState.kCollecting;
	}
	
	/// <summary>
	/// Coins reach this state already credited, so this only releases them on the next tick.
	/// </summary>
	void Collecting()
	{
		FreeCoin();

	}

	void FreeCoin()
	{
		m_animSprite.AutoSort = false;
		BridafenGameBoard.s_gameBoard.FreeCoin( this );
		m_animSprite.AutoSort = false;
	}

	public void UpdateTick()
	{
		switch ( m_state )
		{
				case BehaviorState.kEjecting:
				{
					Ejecting();
					break;
				}
				case BehaviorState.kSitting:
				{
					Sitting();
					break;
				}
				case BehaviorState.kFading:
				{
					Fading();
					break;
				}
				case BehaviorState.kCollecting:
				{
					Collecting();
					break;
				}	
				case BehaviorState.kAutoCollecting:
				{
					AutoCollecting();
					break;
				}
		}

		Vector3 newPos = m_currPos;
		// Depth is recomputed from the board y every tick so overlapping sprites draw in board
		// order.
		m_animSprite.m_sortDepth = (int)-BridafenGameBoard.BoardYtoZ( newPos.y );
		transform.localPosition = newPos;
	}
	
	public void Update()
	{
		if ( m_state == BehaviorState.kSitting )
		{
		}
		else if ( m_state == BehaviorState.kFading )
		{
		}
	}
}
