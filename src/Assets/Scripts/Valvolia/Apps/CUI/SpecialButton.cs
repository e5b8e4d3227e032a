/*
 * Scales a fill meter vertically by a charge amount and enables the button only when the amount
 * reaches 1.
 */
using UnityEngine;

public class SpecialButton : FramedButton
{
	public UISprite m_fillMeterSprite;
	
	[HideInInspector]
	public SpecialPower m_power;
	
	// Use this for initialization
	void Start () 
	{
		SetActiveMeter( 0.0f );
	}
	
	/// <summary>
	/// An amount of 0.5 gives a half-height meter and a disabled button; 1.0 or more enables it.
	/// </summary>
	public void SetActiveMeter( float amount )
	{
		Vector3 scale = Vector3.one;
		scale.y = amount;
		
		m_fillMeterSprite.MakePixelPerfect();
		m_fillMeterSprite.transform.localScale = scale;
		
		if( amount >= 1.0f )
		{
			EnableButton( true );
		}
		else 		
		{
			EnableButton( false );
		}
	}
	
	protected override void Update() 
	{
		base.Update();
	}
}
