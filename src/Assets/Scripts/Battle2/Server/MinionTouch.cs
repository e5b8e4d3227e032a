/*
 * In multiplayer mode, a press going down finds the nearest non-local creep with a push power
 * within c_touchDist of the touch and sends its push power.
 */
using UnityEngine;

public class MinionTouch : MonoBehaviour 
{
	const float c_touchDist = 75;

	void OnPress(bool down)
	{
		Debug.Log("Minion Touch");
		if (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)
		{
			if (down)
			{
				BridafenCreep curMinion = null;
				Vector2 p = (Vector2)BridafenGameBoard.s_gameBoard.MouseToWorld();
				float min = float.MaxValue;
				for (int i=0; i<BridafenGameBoard.s_gameBoard.m_activeCreeps.Count; ++i)
				{
					BridafenCreep m = BridafenGameBoard.s_gameBoard.m_activeCreeps[i]; 
					if (!m.m_isLocal)
					{
						Vector2 touchPos = p;
						// The touch point is lowered by half the creep's Y adjust and compared
						// with the creep's position plus its display offset. Creeps at distances
						// 40 and 60 give 40, and one at 75 or more is never chosen.
						touchPos.y -= m.m_characterData.m_yAdjust * 0.5f;
						float dist = Vector2.Distance(touchPos, (Vector2)(m.m_currPos.ToVector3() + RalveZo.MapData.CalcDisplayOffset(m.m_isLocal)));
						Debug.Log("Pos " + touchPos.x + " " + touchPos.y + "\n pos " + m.m_currPos.x + " " + m.m_currPos.y + "\nDist " + dist + "\n Adjust " + m.m_characterData.m_yAdjust);
						if (m.HasPushPower() && dist < min && dist < c_touchDist)
						{
							min = dist;
							curMinion = m;
						}
					}
				}
				
				if (curMinion != null)
				{
					curMinion.SendPushPower();
				}
			}
		}
	}
}
