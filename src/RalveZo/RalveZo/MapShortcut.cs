using System.Collections.Generic;

namespace RalveZo
{
	//Map Shortcuts represent portions of a map on which creeps that trigger interactions with the shortcut may move down an alternative path (also described with the MapShortcut's associated CreepPath
	//Creep's don't actually physically cut across the shortcut and then cut back onto the main path. Instead their m_path variable is changed and their route is increased by the length of the shortcut (see CreepPath for more information)
	//this shortcut is the base class for all MapShortcuts, but is technically just an always-on shortcut. It is up to the child classes to implement their specific toggle behaviour
	
	//MapShortcut also inherits from MapEvent, so it can be activated/deactivated by MapEventHandlers
	public class MapShortcut : MapEvent
	{
		//MapRadius of the decision point on th emain paths where a creep can choose whether to take the alternative route. If a creep does not choose to take the alternative route, it's added to the waitlist so it won't be asked again.
		//Once it takes the alternative route, it's removed from the waitlist and things continue as usual (if the shortcut respawns after having been taken, all the old creeps have already moved down their routes, but won't have been removed from the waitlist. BE CAREFUL WITH CREEPWAITCOUNT BECAUSE A SHORTCUT CAN FILL UP WITH REMNANT CREEPS)
		public MapRadius m_decisionPointRadius;
		//Radius of the danger zone. Any creep that strays inside this radius after the shortcut toggles (for shortcuts where path toggling is relevant, ie Bridge and switch respectively)
		//will take twice its current health as damage and, if it was on this shortcut, be returned to its old path
		public MapRadius m_dangerZone;
		
		public CreepPath m_alternativePath;
		
		//MapShortcuts all have a waitlist of creeps who are currently on them, see description of m_decisionPointRadius for more info
		
		public int m_creepWaitCount;
		
		public bool m_filterCreeps;
		public MonsterStatData m_allowedCreep1;
		public MonsterStatData m_allowedCreep2;
		public MonsterStatData m_allowedCreep3;
		public MonsterStatData m_allowedCreep4;
		
		//used to count the number of creeps that still have to pass by before the next one is sent down the alternative path
		private int creepWaitCount;
		//HashSet of all the CreepNums of the creeps eligible to take the shortcut
		private HashSet<int> creepWaitList = new HashSet<int>();
		
		//convenience boolean to describe whether the shortcut is usable
		//an MapShortcut is usable by default. Whether or not SecondaryShortcuts like teleporters and bridge switches are to be used is determined by their own versions of this boolean
		public virtual bool usable
		{
			get {return true;}
		}
		
		public void RemoveCreepFromWaitList(BridafenCreep dc)
		{
			creepWaitList.Remove(dc.CreepNum);
		}
		
		//This is the meat of the class. When a shortcut is initialized it checks whether creeps enter it.
		//If the shortcut recognizes that a creep has entered it, it returns true and has the creep take the alternative route, otherwise it lets the creep pass by on its main route
		//Basically, returns true when a CreepNum enters MapShortcut.m_decisionPointRadius and is not already on the waitlist (a creep is added to the waitlist when it enters MapShortcut.m_decisionPointRadius for the first time)
		//Also returns false if it's been told to not take the shortcut via creep type filtering
		//This function is also called repeatedly for each new creep that enters the shortcut's position
		public virtual bool GrabCreep(BridafenCreep dc)
		{
			if(!usable){return false;}
			
			if(m_alternativePath == dc.m_path){return false;}
			//first test against the DisionPointRadius to see if it grabs the creep
			Fixed32 radSq = (Fixed32)m_decisionPointRadius.m_radius*(Fixed32)m_decisionPointRadius.m_radius;
			if (Fixed2.DistanceSq(dc.m_currPos,m_decisionPointRadius.m_position) > radSq)
			{
				//creep is not in the decision radius, return false
				return false;
			}
			
			//if it's filtered by creep type and the creep doesn't match any of the allowed creep types, return false
			if (m_filterCreeps)
			{
				bool noCreepTypes = false;
				if(m_allowedCreep1 != null || m_allowedCreep2 != null || m_allowedCreep3 != null || m_allowedCreep4 != null)
				{
					noCreepTypes = true;
				}
				if(noCreepTypes && m_allowedCreep1 != null && m_allowedCreep1 == dc.m_creepCharacterData.m_creepDefinition){noCreepTypes = false;}
				if(noCreepTypes && m_allowedCreep2 != null && m_allowedCreep2 == dc.m_creepCharacterData.m_creepDefinition){noCreepTypes = false;}
				if(noCreepTypes && m_allowedCreep3 != null && m_allowedCreep3 == dc.m_creepCharacterData.m_creepDefinition){noCreepTypes = false;}
				if(noCreepTypes && m_allowedCreep4 != null && m_allowedCreep4 == dc.m_creepCharacterData.m_creepDefinition){noCreepTypes = false;}
				
				if(noCreepTypes)
				{
					return false;
				}
			}
			
			//if the creep is already in the wait list, it's not new for the shortcut, so just return false
			if (creepWaitList.Contains(dc.CreepNum))
			{
				return false;
			}
			
			//OK, all the checks have been passed, the creep is new for the shortcut, so we add it to the waitlist so we won't bother it in the future
			creepWaitList.Add(dc.CreepNum);
			
			//Now we make sure it's not too soon to send another creep down the alternative route. If it's too soon, we return false for now, but the creep stays on the waitlist so the shortcut won't bother it anymore
			if(creepWaitCount > 0)
			{
				creepWaitCount -= 1;
				return false;
			}
			//if we pass both checks for decisionPointRadius as well as the creep wait list count, then the alternative path is open for taking,
			//so we allow the creep to go down the alt path, and we reset the waitcount to its original, unpassed, value to prepare it for the next creep
			creepWaitCount = m_creepWaitCount;
			return true;
		}
		
		//most shortcuts are not coolDownable, and we want to reset the count for maps which respawn shortucts to prepare them for respawning. If we don't reset them creeps will get sent way off route because of all the extra remnant creeps still on the waitlist
		public override void Reset(bool coolDown=false)
		{
			//reset the vars for the next cycle of enemy spawning (not relevant for non-respawning maps)
			creepWaitCount = m_creepWaitCount;
			creepWaitList.Clear();
		}
		
	}
	
	//Extends the MapShortcut class for those shortcuts which have objects like bridges associated with them that the creeps visually run over
	public class MapShortcutWithObject : MapShortcut
	{
		public UnityEngine.Color32[] m_voxelColors;
		public UnityEngine.Color32[] m_voxelPositions;
		public float m_voxelScale = 1.0f;
		
		//This function is used to find where a path enters a MapRadius
		//It is used when we need to have creeps turn back when they're too fast (MapToggledShortcut or MapSwitch are the only relevant uses at the moment)
		protected void pathRadIntersection(BezierPath2D path, MapRadius rad, out int segmentIndex, out FixedPoint segmentT, bool findCenter=true)
		{
			PathingInfo pathingInfo = new PathingInfo();
			BezierPath2D pathwalker = path;
			FixedPoint t = FixedPoint.Zero;
			int ind = 0;
			bool searching = true;
			
			pathingInfo.m_endReached = false;
			Fixed32 minDistSq = Fixed32.Zero;
			Fixed32 radSq = (Fixed32)rad.m_radius*(Fixed32)rad.m_radius;
			
			//walk down the path with segments of length 10.0 units until we find the first point inside the radius
			while(searching && !pathingInfo.m_endReached)
			{
				pathwalker = pathwalker.GetNextPoint(pathingInfo, (FixedPoint)10);
				Fixed32 currDistSq = Fixed2.DistanceSq(pathingInfo.m_point, rad.m_position);
				if (currDistSq < radSq)
				{
					minDistSq = currDistSq;
					t = pathingInfo.m_segmentT;
					ind = pathingInfo.m_currentSegmentIndex;
					searching = false;
				}
			}
			
			//if findCenter is true, keep walking as long as the path gets closer to the center of the radius
			if(!searching && findCenter)
			{
				bool passedCenter = false;
				while(!passedCenter && !pathingInfo.m_endReached)
				{
					pathwalker = pathwalker.GetNextPoint(pathingInfo, (FixedPoint)10);
					Fixed32 currDistSq = Fixed2.DistanceSq(pathingInfo.m_point, rad.m_position);
					if (currDistSq < radSq && currDistSq < minDistSq)
					{
						minDistSq = currDistSq;
						t = pathingInfo.m_segmentT;
						ind = pathingInfo.m_currentSegmentIndex;
					}
					else
					{
						passedCenter = true;
					}
				}
			}
			segmentIndex = ind;
			segmentT = t;
		}
	}
	
	//used for bridges which teleport the creep from one end to the other, or which have a toggle state for when they're active and when they're not
	public class MapToggledShortcut : MapShortcutWithObject
	{
		private const float c_objSortFudge = -20.0f;
		
		public enum ToggleType
		{
			kShortcutWhenActive,
			kShortcutWhenInactive
		}
		public ToggleType m_toggleType;
		
		public enum StartType
		{
			kStartActive,
			kStartInactive
		}
		public StartType m_startType;
		
		//sprite animation played each time the bridge toggles
		public EngineData.SpriteAnimData m_bridgeAnim;
		//position of the physical object (ie bridge) in the world
		public MapRadius m_bridgePosition;
		
		public EditorSoundSelect m_explodeSound;
		
		private bool m_active;
		//Bridge object is not counted as part of the parent GO, so it has to be created, managed, and destroyed separately
		private IMAnimatedSprite m_attachedSprite;
		private UnityEngine.GameObject m_attachedObject;
		
		//where on the alternative path the danger zone lies, so we know where to send a creep that gets turned back
		private int m_turnBackInd;
		private FixedPoint m_turnBackT = FixedPoint.Zero;
		
		//the shortcut can only be taken when its active state matches its toggle type
		public override bool usable
		{
			get {return (m_toggleType == ToggleType.kShortcutWhenActive && m_active) || (m_toggleType == ToggleType.kShortcutWhenInactive && !m_active);}
		}
		
		//instantiates the Sprite object and its attached GO
		public override void InitDisplay(UnityEngine.Transform parent,int index)
		{
			if(m_initialized)
			{
				return;
			}
			m_initialized = true;
			
			UnityEngine.Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_bridgePosition.m_position, -1);
			
			m_attachedObject = new UnityEngine.GameObject();
			m_attachedObject.name = "SwitchObject_" + index.ToString();
			m_attachedSprite = m_attachedObject.AddComponent<IMAnimatedSprite>();
			CUtilFunctions.ParentAndZeroTransforms(m_attachedObject, parent.gameObject);
			pos.z = 900;
			m_attachedSprite.transform.localPosition = pos;
			m_attachedSprite.PlayAnim(m_bridgeAnim,FixedPoint.Zero);
			
			m_attachedSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(pos.y)+c_objSortFudge;
			m_attachedSprite.Depth = -1;
			m_active = (m_startType == StartType.kStartActive);
			
			//the rest of this is only necessary in the case of MapToggledShortcuts which turn a creep back when they're too fast
			pathRadIntersection(m_alternativePath, m_dangerZone, out m_turnBackInd, out m_turnBackT);
		}
		
		//Behaviour varies greatly depending on MapToggledShortcut.m_toggleType, which dictates under which conditions the map should be toggled (when it's active or inactive)
		public override void Toggle()
		{
			
			m_active = !m_active;
			
			//SFX for when the object toggles on or off
			if(m_explodeSound != null)
			{
				m_explodeSound.Play(-1);
			}

			if (!usable)
			{
				//if the shortcut has just become unusable, have all current creeps still on the shortcut walk down the main path and take damage if they're too close to the danger zone
				Fixed32 minDistSq = (Fixed32)m_dangerZone.m_radius*(Fixed32)m_dangerZone.m_radius;
				for (int i=0;i<BridafenGameBoard.s_gameBoard.m_activeCreeps.Count;i++)
				{
					BridafenCreep creep = BridafenGameBoard.s_gameBoard.m_activeCreeps[i];
					Fixed32 currDistSq = Fixed2.DistanceSq(creep.m_currPos,m_dangerZone.m_position);
					if (currDistSq < minDistSq)
					{
						Fixed2 hitDir = creep.m_currPos - m_dangerZone.m_position;
						FixedPoint percentCreepsHit = FixedPoint.One;
						Fixed32 killDamage = creep.m_health*(Fixed32)2;
						creep.Damaged(killDamage,hitDir,null, percentCreepsHit, false, true, FixedPoint.One);
					}
					if(creep.m_activeShortcut == this)
					{
						creep.ReturnToOldPath(m_turnBackInd,m_turnBackT);
					}
				}
			}
			
			if (!m_active)
			{
				if(m_attachedSprite.numFrames > 1)
				{
					m_attachedSprite.PlayAnim(m_bridgeAnim,FixedPoint.One);
				}
				else
				{
					m_attachedObject.SetActive(false);
				}
			}
			else
			{
				if(m_attachedSprite.numFrames > 1)
				{
					m_attachedSprite.PlayAnim(m_bridgeAnim,FixedPoint.NegativeOne);
				}
				else
				{
					m_attachedObject.SetActive(true);
				}
			}
			
		}

		public override void Unload()
		{
			if(m_attachedObject != null)
			{
				UnityEngine.Object.Destroy(m_attachedObject);
				
			}
		}
		
		public override void Reset(bool coolDown=false)
		{
			base.Reset(false);//reset the creep waitlist and creep count
			
			m_active = (m_startType == StartType.kStartActive);
			if(m_attachedObject != null)
			{
				if(m_attachedSprite.numFrames > 1)
				{
					m_attachedObject.SetActive(true);
				}
				else
				{
					m_attachedObject.SetActive(m_active);
				}
				
				if(m_active)
				{
					m_attachedSprite.SetFrame(0);
				}
				else
				{
					m_attachedSprite.SetFrame(m_attachedSprite.numFrames-1);
				}
			}
		}
	}
	
	//Extends the MapShortcutWithObject class for those shortcuts which have two mutually exclusive paths (and two bridges)
	public class MapSwitch : MapShortcutWithObject
	{
		private const float c_objSortFudge = -20.0f;
		
		//animations played each time the map toggles from one path to the next
		public EngineData.SpriteAnimData m_mainPathBridgeAnim;
		public EngineData.SpriteAnimData m_alternativePathBridgeAnim;
		
		//Locations of the two bridges in the world
		public MapRadius m_mainPathBridgePosition;
		public MapRadius m_alternativePathBridgePosition;
		//area in which if any creep were to intersect with the path after the switch has been toggled, the creep would take damage
		public MapRadius m_mainPathDangerZone;
		
		//used for shortcuts which lead back onto the main path, as opposed to shortcuts which span from one point to a totally disconnected segmennt of the main path
		public CreepPath m_mainPath;
		
		private IMAnimatedSprite m_mainPathBridgeSprite;
		private UnityEngine.GameObject m_mainPathBridgeObject;
		private IMAnimatedSprite m_alternativePathBridgeSprite;
		private UnityEngine.GameObject m_alternativePathBridgeObject;
		
		public EditorSoundSelect m_switchSFX;
		public bool m_timerSwitch;
		public FixedPoint m_timeLimit;
		private BasicEventHandler m_handler;
		
		//points where the paths enter their danger zones and the decision point, so we know where to send creeps who get turned back
		private int m_mainPathTurnBackInd;
		private int m_alternativePathTurnBackInd;
		private int m_mainPathStartInd;
		private FixedPoint m_mainPathTurnBackT = FixedPoint.Zero;
		private FixedPoint m_alternativePathTurnBackT = FixedPoint.Zero;
		private FixedPoint m_mainPathStartT = FixedPoint.Zero;

		private MapSwitchState m_state;
		private enum MapSwitchState
		{
			kMainPath,
			kAlternativePath
		}
		
		//the switch is always usable; whether a creep can be grabbed depends on the switch state (see GrabCreep)
		public override bool usable
		{
			get {return true;}
		}
		
		public override void InitDisplay(UnityEngine.Transform parent,int index)
		{
			if(m_initialized)
			{
				return;
			}
			m_initialized = true;

			UnityEngine.Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_mainPathBridgePosition.m_position, -1);
			
			m_mainPathBridgeObject = new UnityEngine.GameObject();
			m_mainPathBridgeObject.name = "SwitchMainObject_" + index.ToString();
			m_mainPathBridgeSprite = m_mainPathBridgeObject.AddComponent<IMAnimatedSprite>();
			CUtilFunctions.ParentAndZeroTransforms(m_mainPathBridgeObject, parent.gameObject);
			pos.z = 900;
			m_mainPathBridgeSprite.transform.localPosition = pos;
			m_mainPathBridgeSprite.PlayAnim(m_mainPathBridgeAnim,FixedPoint.Zero);
			
			m_mainPathBridgeSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(pos.y)+c_objSortFudge;
			m_mainPathBridgeSprite.Depth = -1;
			
			pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_alternativePathBridgePosition.m_position, -1);
			
			m_alternativePathBridgeObject = new UnityEngine.GameObject();
			m_alternativePathBridgeObject.name = "SwitchAltObject_" + index.ToString();
			m_alternativePathBridgeSprite = m_alternativePathBridgeObject.AddComponent<IMAnimatedSprite>();
			CUtilFunctions.ParentAndZeroTransforms(m_alternativePathBridgeObject, parent.gameObject);
			pos.z = 900;
			m_alternativePathBridgeSprite.transform.localPosition = pos;
			m_alternativePathBridgeSprite.PlayAnim(m_alternativePathBridgeAnim,FixedPoint.Zero);
			
			m_alternativePathBridgeSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(pos.y)+c_objSortFudge;
			m_alternativePathBridgeSprite.Depth = -1;
			
			m_state = MapSwitchState.kMainPath;
			
			if(m_timerSwitch)
			{
				m_handler = m_mainPathBridgeObject.AddComponent<BasicEventHandler>();
				m_handler.m_event = this;
			}
			
			pathRadIntersection(m_alternativePath, m_dangerZone, out m_alternativePathTurnBackInd, out m_alternativePathTurnBackT);
			pathRadIntersection(m_mainPath, m_mainPathDangerZone, out m_mainPathTurnBackInd, out m_mainPathTurnBackT);
			pathRadIntersection(m_mainPath, m_decisionPointRadius, out m_mainPathStartInd, out m_mainPathStartT, true);
			
		}
		
		//alternative path logic for switch shortcuts is different than toggled shortcuts
		public override bool GrabCreep(BridafenCreep dc)
		{
			if(m_state != MapSwitchState.kAlternativePath)
			{
				return false;
			}
			
			return base.GrabCreep(dc);
		}
		
		//the switch can't be toggled while there are creeps inside the danger zone of the current path
		public override bool CanToggle()
		{
			bool badCreep = false;
			MapRadius danger;
			switch(m_state)
			{
				case MapSwitchState.kMainPath:
				default:
					danger = m_mainPathDangerZone;
					break;
				case MapSwitchState.kAlternativePath:
					danger = m_dangerZone;
					break;
			}
			Fixed32 minDistSq = (Fixed32)danger.m_radius*(Fixed32)danger.m_radius;
			for (int i=0;i<BridafenGameBoard.s_gameBoard.m_activeCreeps.Count;i++)
			{
				BridafenCreep creep = BridafenGameBoard.s_gameBoard.m_activeCreeps[i];
				Fixed32 currDistSq = Fixed2.DistanceSq(creep.m_currPos,danger.m_position);
				if (currDistSq < minDistSq)
				{
					badCreep = true;
					break;
				}
			}
			
			return !badCreep;
		}
		
		//toggle the current switch configuration and switch which bridge is played
		//creeps inside the danger zone of the current path take damage, and creeps on this shortcut are returned to their old path
		public override void Toggle()
		{
			//common switch configuration
			IMAnimatedSprite attached;
			IMAnimatedSprite otherSprite;
			
			EngineData.SpriteAnimData attachedAnim;
			EngineData.SpriteAnimData otherSpriteAnim;
			
			UnityEngine.Vector3 point;
			
			MapRadius danger;
			
			MapSwitchState newState;
			switch(m_state)
			{
				case MapSwitchState.kMainPath:
				default:
					attached = m_mainPathBridgeSprite;
					otherSprite = m_alternativePathBridgeSprite;
					
					attachedAnim = m_mainPathBridgeAnim;
					otherSpriteAnim = m_alternativePathBridgeAnim;
					
					point = BridafenGameBoard.s_gameBoard.FixedToWorld(m_mainPathBridgePosition.m_position, -1);
					
					danger = m_mainPathDangerZone;
					newState = MapSwitchState.kAlternativePath;
					break;
				case MapSwitchState.kAlternativePath:
					attached = m_alternativePathBridgeSprite;
					otherSprite = m_mainPathBridgeSprite;
					
					attachedAnim = m_alternativePathBridgeAnim;
					otherSpriteAnim = m_mainPathBridgeAnim;
					
					point = BridafenGameBoard.s_gameBoard.FixedToWorld(m_alternativePathBridgePosition.m_position, -1);
					
					danger = m_dangerZone;
					newState = MapSwitchState.kMainPath;
					break;
			}
			
			Fixed32 dangerSq = (Fixed32)danger.m_radius*(Fixed32)danger.m_radius;
			for (int i=0;i<BridafenGameBoard.s_gameBoard.m_activeCreeps.Count;i++)
			{
				BridafenCreep creep = BridafenGameBoard.s_gameBoard.m_activeCreeps[i];
				Fixed32 currDistSq = Fixed2.DistanceSq(creep.m_currPos,danger.m_position);
				if (currDistSq < dangerSq)
				{
					Fixed2 hitDir = creep.m_currPos - danger.m_position;
					FixedPoint percentCreepsHit = FixedPoint.One;
					Fixed32 killDamage = creep.m_health*(Fixed32)2;
					creep.Damaged(killDamage,hitDir,null, percentCreepsHit, false, true, FixedPoint.One);
				}
				if(creep.m_activeShortcut == this)
				{
					creep.ReturnToOldPath(m_alternativePathTurnBackInd,m_alternativePathTurnBackT);
				}
			}
			
			otherSprite.PlayAnim(otherSpriteAnim,FixedPoint.NegativeOne);
			attached.PlayAnim(attachedAnim,FixedPoint.One);
			m_state = newState;
			if(m_timerSwitch && m_handler != null)
			{
				m_handler.Activate(m_timeLimit);
			}
			if(m_switchSFX != null)
			{
				m_switchSFX.Play(-1);
			}
		}
		
		public override void Unload()
		{
			if(m_mainPathBridgeObject != null)
			{
				UnityEngine.Object.Destroy(m_mainPathBridgeObject);
			}
			if(m_alternativePathBridgeObject != null)
			{
				UnityEngine.Object.Destroy(m_alternativePathBridgeObject);
			}
		}
		
		public override void Reset(bool coolDown=false)
		{
			base.Reset(false);//reset the creep waitlist and creep count
			
			if (!coolDown)
			{
				m_state = MapSwitchState.kMainPath;
				
				m_mainPathBridgeSprite.SetFrame(0);
				m_alternativePathBridgeSprite.SetFrame(m_alternativePathBridgeSprite.numFrames-1);
			}
			else
			{
				//timer switches go back to the main path when their time runs out
				if(m_timerSwitch)
				{
					if(m_state == MapSwitchState.kAlternativePath)
					{
						Toggle();
					}
				}
			}
			if(m_handler != null)
			{
				m_handler.Deactivate();
				if(!coolDown && !BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Contains(m_handler))
				{
					BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Add(m_handler);
				}
			}
		}
	}
	
	
	//Extends the MapShortcut class for those shortcuts which have a teleporter associated with immediately teleporting from one point on the main path to another
	public class MapTeleporter : MapShortcut
	{
		private const float c_objSortFudge = -20.0f;
		
		public EditorSoundSelect m_teleporterSound;
		
		public enum StartType
		{
			kStartActive,
			kStartInactive
		}
		public StartType m_startType;
		
		public EngineData.SpriteAnimData m_entryTeleporterAnim;
		public MapRadius m_entryTeleporterPosition;
		public EngineData.SpriteAnimData m_exitTeleporterAnim;
		public bool m_teleporterVFX;
		private UnityEngine.GameObject m_attachedObject;
		private IMAnimatedSprite m_attachedSprite;
		
		private bool m_active;
		
		//override the usable variable above, so the shortcut can't be taken if the shortcur is "turned off"
		public override bool usable
		{
			get {return m_active;}
		}
		
		//instantiate stuff here if anything were needed for the teleporter
		public override void InitDisplay(UnityEngine.Transform parent, int index)
		{
			if(m_initialized)
			{
				return;
			}
			m_initialized = true;
			
			UnityEngine.Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_entryTeleporterPosition.m_position, -1);
			
			m_attachedObject = new UnityEngine.GameObject();
			m_attachedObject.name = "AlternativePathObject_" + index.ToString();
			CUtilFunctions.ParentAndZeroTransforms(m_attachedObject, parent.gameObject);
			
			pos.z = 900;
			if(m_entryTeleporterAnim != null)
			{
				m_attachedSprite = m_attachedObject.AddComponent<IMAnimatedSprite>();
				m_attachedSprite.transform.localPosition = pos;
				m_attachedSprite.PlayAnim(m_entryTeleporterAnim,FixedPoint.Zero);
				
				m_attachedSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(pos.y)+c_objSortFudge;
				m_attachedSprite.Depth = -1;
			}
			
			m_active = (m_startType == StartType.kStartActive);
		}
		
		public override void Toggle()
		{
			m_active = !m_active;
		}
		
		public override void Unload()
		{
			if(m_attachedObject != null)
			{
				UnityEngine.Object.Destroy(m_attachedObject);
			}
		}

		public override void Reset(bool coolDown=false)
		{
			base.Reset(false);//reset the creep waitlist and creep count
			
			m_active = (m_startType == StartType.kStartActive);
		}
	}
	
	//intersections regulate creep flow relative to traffic. They don't inherit from MapEvent
	public class MapIntersection : DataEditor.EditableDataObject
	{
		//intersection's position. right now we consider the position as a MapRadius in case in the future it's more appropriate to use a MapRectangle or MapDisk instead
		public MapRadius m_position;
		//traffic value
		public int m_trafficValue;
		public System.Collections.Generic.LinkedList<BridafenCreep> m_trafficCreeps;
		private int m_playerIndex;
		
		public void Reset()
		{
			if(m_trafficCreeps != null)
			{
				m_trafficCreeps.Clear();
			}
			else
			{
				m_trafficCreeps = new System.Collections.Generic.LinkedList<BridafenCreep>();
			}
			m_trafficValue = 0;
		}
	}
	
	//Usually for things like gates on the map, when a radius needs to stop all creeps from passing through it and a BasicEventHandler needs to manage those blockers' lifetimes
	public class MapObstruction : MapEvent
	{
		private const float c_objSortFudge = -20.0f;
		
		//region in which creeps will be blocked from moving (only when m_active is true)
		public MapRadius m_positionRadius;
		
		//sprite animation for the physical blocker object, which will be played when m_active is true
		public EngineData.SpriteAnimData m_blockerAnim;
		
		//the amount of time to be spent in the m_active state, after which BasicEventHandler m_handler will deactivate the blocker
		public FixedPoint m_blockerTime;
		private bool m_active;
		
		//handler in charge of toggling the wall state
		private BasicEventHandler m_handler;
		
		//BasicEventHandler and the gameObject it's attached to and the sprite
		private IMAnimatedSprite m_attachedSprite;
		private UnityEngine.GameObject m_attachedObject;

		public override void InitDisplay(UnityEngine.Transform parent,int index)
		{
			if(m_initialized)
			{
				return;
			}
			m_initialized = true;

			UnityEngine.Vector3 pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_positionRadius.m_position, -1);
			
			m_attachedObject = new UnityEngine.GameObject();
			m_attachedObject.name = "BlockerObject_" + index.ToString();
			m_attachedSprite = m_attachedObject.AddComponent<IMAnimatedSprite>();
			CUtilFunctions.ParentAndZeroTransforms(m_attachedObject, parent.gameObject);
			pos.z = 900.0f;
			m_attachedSprite.transform.localPosition = pos;
			m_attachedSprite.PlayAnim(m_blockerAnim,FixedPoint.Zero);
			
			m_attachedSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(pos.y)+c_objSortFudge;
			
			m_attachedSprite.Depth = -1;
			
			m_handler = m_attachedObject.AddComponent<BasicEventHandler>();
			
			m_handler.m_event = this;
		}
		
		//returns the whether the creep has been intersected by the blocker (whether its m_currPos is within m_positionRadius)
		public bool GrabCreep(BridafenCreep dc)
		{
			if(!m_active)
			{
				return false;
			}
			
			//blockers never block flyers
			if(dc.m_pathWalkerCharacterData.m_isFlyer)
			{
				return false;
			}
			
			Fixed32 radSq = (Fixed32)m_positionRadius.m_radius*(Fixed32)m_positionRadius.m_radius;
			return Fixed2.DistanceSq(dc.m_currPos,m_positionRadius.m_position) < radSq;
		}
		
		//turns on the blocker
		public override void Toggle()
		{
			if (m_attachedSprite != null)
			{
				m_attachedSprite.PlayAnim(m_blockerAnim,FixedPoint.One);
			}
			
			//turn on the obstruction
			m_active = true;
			
			//give the handler its lifespan so it can dispose of it when the time runs out
			if (m_handler != null)
			{
				m_handler.Activate(m_blockerTime);
			}
		}
		
		public override void Unload()
		{
			if(m_attachedObject != null)
			{
				UnityEngine.Object.Destroy(m_attachedObject);
			}
		}
		
		//sets frame of animation depending on whether it's a cooldown (blocker has existed its whole m_blockerTime so we play it backwards to have it disappear) or if it's a reboot (blocker hadn't finished its m_blockerTime before the end of the loop, so we set the frame to the 0th one)
		public override void Reset(bool coolDown=false)
		{
			if (m_attachedSprite != null)
			{
				if (coolDown && m_active)
				{
					//if it's a cooldown i.e. the blocker has had its full lifetime, play its disappearing animation
					m_attachedSprite.PlayAnim(m_blockerAnim,FixedPoint.NegativeOne);
				}
				else
				{	
					//otherwise just return it to a passable state without showing the animation for having it disappear
					m_attachedSprite.SetFrame(0);
				}
			}
			
			//obstruction is no longer up
			m_active = false;
			
			if (m_handler != null)
			{
				m_handler.Deactivate();
				if(!coolDown && !BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Contains(m_handler))
				{
					BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Add(m_handler);
				}
			}
		}
	}
}
