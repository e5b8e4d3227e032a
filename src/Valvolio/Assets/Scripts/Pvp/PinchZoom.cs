/*
 * Zooms a map by pinching. OnPinch turns finger movement into a target scale clamped between
 * p_scaleMin and c_scaleMax, and LateUpdate eases the real scale toward it. When m_recenter is
 * set, it shifts the map so the pinched point stays under the fingers. While easing, it pushes the
 * scale into the drag panel and runs that panel's late update itself so the drag limits follow;
 * Enable(false) pauses the easing.
 */
using UnityEngine;

public class PinchZoom : MonoBehaviour
{
	public const float c_scaleMax = 1.5f;

	private const float c_closeEnoughScale = 0.001f;
	private const float c_rayCastDist = 10f;

	public SimpleDragPanel m_dragPanel;
	public bool m_recenter = false;

	[HideInInspector]
	public Vector3 m_mapSize = new Vector3( 1f, 1f, 0f );

	public static PinchZoom s_pinchZoom;
	public float m_gestureScaleFactor = 0.05f;

	public float m_smoothSpeed = 7f;

	private bool m_needsUpdate = false;
	private Vector3 m_endScale = Vector3.one;
	private Vector3 m_intermediateScale = Vector3.one;
	private Vector3 m_midPointDisplay = Vector3.zero;
	private Vector3 m_midPointGame = Vector3.zero;

	/// <summary>
	/// Unit vectors along the two screen diagonals. Pinch movement is measured along whichever
	/// diagonal it follows more closely.
	/// </summary>
	private Vector3 m_aspectRatioVector = new Vector2( Screen.width, Screen.height ).normalized;
	private Vector3 m_aspectRatioVector2 = new Vector2( Screen.width, -Screen.height ).normalized;

	private Vector3 m_oldPos = Vector3.zero;
	private bool m_enabled = true;

	void Awake()
	{
		s_pinchZoom = this;
	}

#region Members
	/// <summary>
	/// Smallest scale at which the map still fills the reference size along its limiting side.
	/// Example: a 16:9 screen (1.78) and a 2000×1000 map (2.0) use height, so refHeight 640 gives
	/// 0.64.
	/// </summary>
	public float p_scaleMin 
	{
		get
		{
			float screenRatio = (float)Screen.width / (float)Screen.height;
			float mapRatio = m_mapSize.x / m_mapSize.y;

			if ( screenRatio < mapRatio )
			{
				return GeneralGlobalVariables.s_generalGLobalVariables.m_refHeight / m_mapSize.y;
			}
			else
			{
				return GeneralGlobalVariables.s_generalGLobalVariables.m_refWidth / m_mapSize.x;
			}
		}
	}
#endregion

	public void Enable( bool enabled )
	{
		m_enabled = enabled;
	}

	private void LateUpdate()
	{
		if ( m_needsUpdate && m_enabled )
		{
			// Lerp factor deltaTime × smoothSpeed. At 60 fps and speed 7, each frame closes about
			// 12% of the remaining gap.
			m_intermediateScale.x = Mathf.Lerp( m_intermediateScale.x, m_endScale.x, Time.deltaTime * m_smoothSpeed );
			m_intermediateScale.y = Mathf.Lerp( m_intermediateScale.y, m_endScale.y, Time.deltaTime * m_smoothSpeed );

			m_intermediateScale.x = Mathf.Clamp( m_intermediateScale.x, p_scaleMin, c_scaleMax );
			m_intermediateScale.y = Mathf.Clamp( m_intermediateScale.y, p_scaleMin, c_scaleMax );

			m_intermediateScale.z = m_intermediateScale.y;

			transform.localScale = m_intermediateScale;

			// Projects the remembered local point under the pinch back to the screen and moves the
			// map by the difference from the finger midpoint.
			if ( m_recenter )
			{
				Vector3 test = UICamera.currentCamera.WorldToScreenPoint( transform.TransformPoint(m_midPointGame) );

				m_midPointDisplay.z = 0;
				test.z = 0;
				transform.localPosition += ( m_midPointDisplay - test );
			}

			m_dragPanel.m_scale = m_intermediateScale;
			m_dragPanel.SetDragLimits();
			// The panel's own late update is turned off while easing so the two don't fight; it is
			// turned back on once the scale is within 0.001 of the target.
			m_dragPanel.m_lateUpdateDisabled = true;
			m_dragPanel.ManualLateUpdate();
			// Remembered so OnPinch can tell whether the map has moved since the last zoom step.
			m_oldPos = transform.localPosition;
			// Checking x alone is enough because x and y receive the same delta and the same
			// clamp.
			if ( Mathf.Abs( m_endScale.x - m_intermediateScale.x ) < c_closeEnoughScale )
			{
				m_needsUpdate = false;
				m_dragPanel.m_lateUpdateDisabled = false;
			}
		}
	}

	private void OnPinch( PinchGesture gesture )
	{
		FingerGestures.Finger fingerOne = gesture.Fingers[ 0 ];
		FingerGestures.Finger fingerTwo = gesture.Fingers[ 1 ];

		// The finger direction is scaled by the delta, and the largest absolute projection onto
		// either diagonal keeps the delta's sign. For horizontal fingers on 16:9, a delta of 10
		// becomes about 8.72, which times 0.05 is a 0.436 scale change.
		Vector2 relativeVector = (fingerOne.Position - fingerTwo.Position).normalized * gesture.Delta;
		float aspectRatioCorrectedDelta = Mathf.Max( Mathf.Abs( Vector2.Dot( relativeVector, m_aspectRatioVector ) ), Mathf.Abs( Vector2.Dot( relativeVector, m_aspectRatioVector2 ) ) );
		aspectRatioCorrectedDelta *= Mathf.Sign( gesture.Delta );

		// calculate scale
		float scaleFactor = aspectRatioCorrectedDelta * m_gestureScaleFactor;

		// calculate the midpoint of the gesture
		m_midPointDisplay = gesture.Position;

		switch ( gesture.Phase )
		{
			case ContinuousGesturePhase.Started:

				// Takes a point 10 units along the camera ray through the pinch, converts it into
				// map space and flattens it. This is the point to keep under the fingers.
				Ray ray = UICamera.currentCamera.ScreenPointToRay( gesture.Position );
				m_midPointGame = ( transform.InverseTransformPoint( ray.GetPoint(c_rayCastDist) ) );
				m_midPointGame.z = 0;

				break;
			case ContinuousGesturePhase.Updated:

				// The point is re-taken only if the map moved more than 0.1 since the last eased
				// frame, for example after a drag.
				if ( Vector3.Distance( m_oldPos, transform.localPosition ) > 0.1f )
				{
					ray = UICamera.currentCamera.ScreenPointToRay( gesture.Position );
					m_midPointGame = ( transform.InverseTransformPoint( ray.GetPoint( c_rayCastDist ) ) );
					m_midPointGame.z = 0;
				}

				break;
			case ContinuousGesturePhase.Ended:
				break;
		}

		// The target starts from the scale now shown, not from the previous target, so each pinch
		// event adds to the current scale.
		m_intermediateScale = transform.localScale;
		m_endScale = transform.localScale;

		// adjust scale
		m_endScale.x += scaleFactor;
		m_endScale.y += scaleFactor;

		m_endScale.x = Mathf.Clamp( m_endScale.x, p_scaleMin, c_scaleMax );
		m_endScale.y = Mathf.Clamp( m_endScale.y, p_scaleMin, c_scaleMax );

		m_needsUpdate = true;
	}
}
