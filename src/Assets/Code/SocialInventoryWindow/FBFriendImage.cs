/*
 * Shows one friend's picture downloaded from a URL. When several friends share a spot (m_friends),
 * a click fans their images out into a grid, and they collapse back to the recorded position after
 * three seconds. Refresh records that position and shows the multi badge when more than one friend
 * shares the spot.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FBFriendImage : MonoBehaviour
{
	public UITexture m_texture;
	public UISprite m_sprite;
	[HideInInspector]
	public List<FBFriendImage> m_friends;
	public UISprite m_multi;

	private Vector3 m_origPos;
	
	public bool m_expanded;

	/// <summary>
	/// This static counter is shared by every instance. Each Friend assignment takes three new
	/// depths, so later assignments draw on top.
	/// </summary>
	public static int s_depth = 2;

	private FBFriend m_friend;
	public FBFriend Friend
	{
		get
		{
			return m_friend;
		}
		set
		{
			if (m_friend != null && m_friend != value || !m_pathName.Equals(value.m_picPath))
			{
				m_friend = value;
				StartCoroutine(CR_GetImage());
			}
			m_expanded = false;
			m_texture.depth = s_depth++;
			m_sprite.depth = s_depth++;
			m_multi.depth = s_depth++;
		}
	}

	private string m_pathName = string.Empty;

	private System.Collections.IEnumerator CR_GetImage()
	{

		// Cleared before the request, so a failed download leaves it empty and the next assignment
		// of the same friend downloads again.
		m_pathName = string.Empty;

		WWW request = new WWW(m_friend.m_picPath);
		yield return request;
		
		if (request.error == null)
		{
			m_pathName = m_friend.m_picPath;
		}

		m_texture.mainTexture = request.texture;
	}

	private void Start()
	{

	}

	private void Update()
	{

	}

	public void WaitToRefresh()
	{
		StartCoroutine(CR_WaitToRefresh());
	}

	private System.Collections.IEnumerator CR_WaitToRefresh()
	{
		yield return null;
		Refresh();
	}
	
	public void Refresh()
	{
		m_multi.gameObject.SetActive(m_friends != null && m_friends.Count > 1);
		m_origPos = transform.localPosition;
	}

	public System.Collections.IEnumerator CR_SlideIn()
	{
		yield return new WaitForSeconds(3f);

		for (int i = 0; i < m_friends.Count; i++)
		{
			TweenPosition.Begin( m_friends[i].gameObject, 0.25f, m_origPos);
			m_friends[i].m_expanded = false;
		}

		StartCoroutine(CR_Closed());
	}

	private System.Collections.IEnumerator CR_Closed()
	{
		yield return new WaitForSeconds(0.26f);

		for (int i = 0; i < m_friends.Count; i++)
		{
			m_multi.gameObject.SetActive(m_friends != null && m_friends.Count > 1);
			m_friends[i].m_expanded = false;
		}
	}

	private void OnClick()
	{
		Vector3 adjust = Vector3.right * 55f;
		Vector3 vertical = Vector3.zero;
		Vector3 center = Vector3.zero;
        if (m_expanded)
        {
            return;
        }
		if (m_friends != null && m_friends.Count > 1)
		{
			// Rows = √count rounded, columns = ceil(count ÷ rows), and the grid shifts up by
			// round((rows−1)×0.499) steps of 55. For example, 10 friends give 3 rows, 4 columns
			// and a 55 upward shift; 5 friends give 2 rows, 3 columns and no shift.
			int row = (int)Math.Round(Mathf.Sqrt(m_friends.Count), MidpointRounding.AwayFromZero);
			int column = (int)Mathf.Ceil((float)m_friends.Count / (float)row);

			float temp = Mathf.Round(((float)row - 1) * 0.499f);
			center = Vector3.up * temp * 55f;

			vertical = Vector3.down * 55f;

			for (int i = 0; i < m_friends.Count; i++)
			{
				TweenPosition.Begin( m_friends[i].gameObject, 0.25f, m_origPos + center + (adjust * (float)(i % column)) + (vertical * (float)(i / column)));
				m_friends[i].m_multi.gameObject.SetActive(false);
				m_friends[i].m_expanded = true;
			}
			StartCoroutine(CR_SlideIn());
		}
	}
}
