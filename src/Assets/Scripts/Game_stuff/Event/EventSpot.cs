/*
 * Places an event marker on the world map. LoadEventSpot adds a sprite and a box collider if they
 * are missing, plays the first animation given, moves the marker to the event's map location and
 * sizes the collider to its widgets. Unload stops the animation, and a click opens the event
 * window.
 */
using UnityEngine;
using System.Collections.Generic;
public class EventSpot : MonoBehaviour {

	public IMAnimatedSprite m_spotImage;
	
	public UnityEngine.BoxCollider m_collider;
	
	public EngineData.SpriteAnimData m_spotImageData;

	public void LoadEventSpot(EventInfo ei, List<EngineData.SpriteAnimData> sad)
	{
		if(m_spotImage == null){
			m_spotImage = gameObject.AddComponent<IMAnimatedSprite>();
		}
		
		// With no animation data the sprite keeps whatever it showed before.
		if(sad != null && sad.Count > 0) {
			m_spotImageData = sad[0];
			m_spotImage.PlayAnim(m_spotImageData, FixedPoint.One);
			m_spotImage.Depth = 100;
			m_spotImage.AutoSort = true;
		}
		
		if(m_collider == null)
		{
			m_collider = gameObject.AddComponent<BoxCollider>();
		}
		
		gameObject.transform.localPosition = ei.m_worldMapLocation;

		// Runs after the sprite is set up so the collider covers its widgets.
		NGUITools.UpdateWidgetCollider(gameObject);
	}
	
	public void Unload()
	{
		m_spotImageData = null;
		
		if(m_spotImage != null) { 
			m_spotImage.Unload();
			m_spotImage.StopAnim();
			m_spotImage.AutoSort = false;
		}
	}
	
	public void OnClick()
	{
		CWindowManager.s_windowManager.OpenWindow("EventWindow");
	}
}
