/*
 * Base class for board spots where heroes are placed. AttachIndicator has to run first: it creates
 * the spot object from a prefab, links the Spot back to this object, and adds the spot sprite plus
 * a hidden ghost sprite at the same position. The other methods use m_spot, m_spotSprite and
 * m_ghostSprite. ActivateSpot picks the active or inactive animation from the hero deck and,
 * outside multiplayer, the player's gold. Unload destroys whichever sprite objects were created.
 */
using System.Security.Cryptography;
using UnityEngine;

namespace RalveZo
{
	public class PlacementSpot : DataEditor.EditableDataObject
	{
		/// <summary>
		/// True when this spot's player index matches the local player. This selects the display
		/// offset and the targeting side.
		/// </summary>
		public bool m_isLocal { get { return (m_playerIndex == BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex); } }

		public Fixed2 m_position;

		public EngineData.SpriteAnimData m_spotAnimOverride;

		public BridafenHero m_occupied;
		public IMAnimatedSprite m_spotSprite;
		protected IMAnimatedSprite m_ghostSprite;
		public Spot m_spot;

		public bool m_socialOccupied;
		public int m_playerIndex;

		public override bool Registerable { get { return true; } }
		public virtual void AttachIndicator(GameObject spotPrefab, Transform parent)
		{
			Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_position.ToVector2(), -1.0f);
			// Depth is fixed at 900 before the player-dependent offset is added.
			pos.z = 900;

			GameObject spotInst = CUtilFunctions.InstantiateAsChild(parent, spotPrefab);
			m_spot = spotInst.GetComponent<Spot>();
			m_spot.m_placementSpot = this;
			m_spotSprite = spotInst.AddComponent<IMAnimatedSprite>();
			m_spotSprite.m_depth = -1;
			// The same offset position is used for both the spot and the ghost.
			pos += MapData.CalcDisplayOffset(m_isLocal);
			m_spotSprite.transform.localPosition = pos;

			GameObject ghost = new GameObject();
			ghost.name = "SpotGhostObject";
			m_ghostSprite = ghost.AddComponent<IMAnimatedSprite>();
			// The ghost is parented with zeroed transforms, then moved to the spot position, and
			// it stays hidden until DisplayGhost.
			CUtilFunctions.ParentAndZeroTransforms(ghost, parent.gameObject);
			m_ghostSprite.transform.localPosition = pos;
			m_ghostSprite.ShowSprite(false);
		}

		public virtual void DisplayGhost(CharacterData cd)
		{
			double xAdjust = 0.1;

			m_ghostSprite.gameObject.SetActive(true);
			m_ghostSprite.PlayAnimWithFacing(cd.m_idleAnim, new Fixed2((FixedPoint)(int)xAdjust, (FixedPoint)(-1)), FixedPoint.One);
			m_ghostSprite.Scale = new Fixed2(BridafenCharacter.s_testCharacterScale, BridafenCharacter.s_testCharacterScale);
			Color c = Color.white;
			// An alpha of 0.25 draws the ghost as a faint preview.
			c.a = 0.25f;
			m_ghostSprite.color = c;
			Vector3 vect = BridafenGameBoard.s_gameBoard.FixedToWorld(m_position, -1.0f);
			vect.y += cd.m_yAdjust * BridafenCharacter.s_testCharacterScale.ToFloat();
			vect.z = BridafenGameBoard.BoardYtoZ(vect.y);
			m_ghostSprite.transform.localPosition = vect;
		}

		public void HideGhost()
		{
			m_ghostSprite.gameObject.SetActive(false);
		}

		public void DisplaySpot(bool enabled)
		{
			m_spotSprite.gameObject.SetActive(enabled);
			m_spot.m_enabled = enabled;
		}

		public void ActivateSpot()
		{
			// Compares the player's gold with the camp cost at that player's current cost level.
			bool hasGold = BridafenGameBoard.s_gameBoard.m_players[m_playerIndex].m_gold >= BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_campCosts[CActiveHeroItem.CostLevel[m_playerIndex]];

			//first see if there's a hero on the deck with that type
			bool heroExists = false;
			// Looks for a deck item that has a hero, is not yet placed and matches this spot's
			// type. Any other spot type leaves this false.
			switch (m_spot.m_spotType)
			{
				case Spot.SpotLocation.Melee:
					heroExists = BridafenGameBoard.s_gameBoard.m_heroDeck.Exists(delegate(CActiveHeroItem a) { return !a.m_placed && a.Hero != null && a.Hero.m_data.SpotType == Spot.SpotLocation.Melee; });
					break;
				case Spot.SpotLocation.Ranged:
					heroExists = BridafenGameBoard.s_gameBoard.m_heroDeck.Exists(delegate(CActiveHeroItem a) { return !a.m_placed && a.Hero != null && a.Hero.m_data.SpotType == Spot.SpotLocation.Ranged; });
					break;
				case Spot.SpotLocation.Support:
					heroExists = BridafenGameBoard.s_gameBoard.m_heroDeck.Exists(delegate(CActiveHeroItem a) { return !a.m_placed && a.Hero != null && a.Hero.m_data.SpotType == Spot.SpotLocation.Support; });
					break;
			}
			// Multiplayer ignores gold and needs only a matching hero.
			if (BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer) 
			{
				ActivateSpot(heroExists);
			} 
			else 
			{
				ActivateSpot(hasGold && heroExists);
			}
		}

		public void ActivateSpot(bool active)
		{
			if (!active)
			{
				PlayInactiveAnim();
			}
			else
			{
				PlayActiveAnim();
			}
		}

		/// <summary>
		/// Subclasses override this to pick map or type-specific sprites.
		/// </summary>
		public virtual void PlayColoredAnim()
		{
			PlayActiveAnim();
		}

		public virtual void PlayInactiveAnim()
		{
			// If the global animation is missing, the sprite keeps whatever it was playing.
			if (BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_inactiveSpotAnim != null)
			{
				m_spotSprite.PlayAnim(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_inactiveSpotAnim, 1);
			}
		}

		public virtual void PlayActiveAnim()
		{
			if (BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_activeSpotAnim != null)
			{
				m_spotSprite.PlayAnim(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_activeSpotAnim, FixedPoint.one);
			}
		}

		/// <summary>
		/// Only objects that were actually created are destroyed.
		/// </summary>
		public override void Unload()
		{
			base.Unload();
			if (m_spotSprite != null)
			{
				GameObject.Destroy(m_spotSprite.gameObject);
			}
			if (m_ghostSprite != null)
			{
				GameObject.Destroy(m_ghostSprite.gameObject);
			}
		}
	}
}
