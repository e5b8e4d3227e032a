using System.Collections.Generic;
using UnityEngine;
using RalveZo;

// A stage's flag on the world map (pooled by the board's m_mapFlagManager): placed at its MapSpot with its number,
// carries the pictures of the friends who got that far; a tap on it opens the stage's LevelInfoWindow, a drag on it
// drags the map.
[RequireComponent(typeof(SimpleDragPanelContents))]
public class Map : MonoBehaviour
{
	const float c_labelOffsetY = -30.0f;
	const float c_friendOffsetY = 45.0f;

	public UIButton m_button;

	private MapSpot m_mapSpot;
	private UILabel m_label;
	private List<FBFriendImage> m_friends = new List<FBFriendImage>();
	private bool m_buttonWired = false;

	public SimpleDragPanel DragPanel
	{
		set { GetComponent<SimpleDragPanelContents>().draggablePanel = value; }
	}

	public void Place(MapSpot spot, UILabel label)
	{
		m_mapSpot = spot;
		m_label = label;
		name = spot.m_nodeName;
		transform.localPosition = BridafenGameBoard.s_gameBoard.FixedToWorld(spot.m_position, -1f);
		if (m_label != null)
		{
			m_label.text = (spot.m_mapSpotNum + 1).ToString();
			m_label.transform.position = transform.position;
			m_label.transform.localPosition += Vector3.up * c_labelOffsetY;
		}
		if (!m_buttonWired && m_button != null && m_button.gameObject != gameObject)
		{
			EventDelegate.Add(m_button.onClick, Clicked);
			m_buttonWired = true;
		}
	}

	public void AddFriend(FBFriend friend, FBFriendImage image)
	{
		image.transform.position = transform.position;
		image.transform.localPosition += Vector3.up * c_friendOffsetY;
		image.m_friends = m_friends;
		image.Friend = friend;
		m_friends.Add(image);
	}

	public void RefreshFriends()
	{
		for (int i = 0; i < m_friends.Count; i++)
		{
			m_friends[i].Refresh();
		}
	}

	// The board releases the friend pictures to their pool itself.
	public void Unload()
	{
		m_friends.Clear();
		m_mapSpot = null;
		m_label = null;
	}

	void OnClick()
	{
		Clicked();
	}

	private void Clicked()
	{
		if (m_mapSpot == null || !BridafenGameBoard.s_gameBoard.m_inputEnabled)
		{
			return;
		}
		BridafenGameBoard.s_gameBoard.m_currentMapSpot = m_mapSpot;
		LevelInfoWindow.s_mapSpot = m_mapSpot;
		CWindowManager.Singleton.OpenWindow("LevelInfoWindow");
	}
}
