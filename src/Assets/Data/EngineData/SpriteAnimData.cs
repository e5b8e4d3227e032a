using UnityEngine;
using System.Collections.Generic;
using DataEditor;

namespace EngineData
{
	// A texture atlas of a data project: its sprites (m_atlasSprites, else its AtlasSpriteData children), and the
	// NGUI atlas made of them when the project loads. Its animations and still sprites sit under it.
	public class TextureAtlasData : EditableDataObject
	{
		public static int s_shaderQualityLevel = 0;

		public List<AtlasSpriteData> m_atlasSprites = new List<AtlasSpriteData>();
		public List<UISpriteData> m_uiSpriteDatas = new List<UISpriteData>();
		public float m_textureScale = 1f;
		public FixedPoint m_textureScaledFP = FixedPoint.One;
		public UIAtlas nguiAtlas;

		public override bool Registerable
		{
			get { return true; }
		}

		public override void PostLoad(Transform parent)
		{
			m_textureScaledFP = (FixedPoint)m_textureScale;
			if (m_atlasSprites.Count == 0)
				m_atlasSprites = GetChildrenOfType<AtlasSpriteData>();
			m_uiSpriteDatas.Clear();
			for (int i = 0; i < m_atlasSprites.Count; ++i)
			{
				m_uiSpriteDatas.Add(m_atlasSprites[i].ToUISpriteData());
			}
			GameObject go = new GameObject(m_nodeName ?? "TextureAtlas");
			if (parent != null)
				go.transform.parent = parent;
			nguiAtlas = go.AddComponent<UIAtlas>();
			nguiAtlas.spriteList = m_uiSpriteDatas;
			base.PostLoad(parent);
		}

		public override void Unload()
		{
			if (nguiAtlas != null)
				Object.Destroy(nguiAtlas.gameObject);
			nguiAtlas = null;
			base.Unload();
		}
	}

	// One sprite of an atlas: where it is in the texture, its size trimmed and untrimmed.
	public class AtlasSpriteData : EditableDataObject
	{
		public string m_spriteName;
		public int m_x;
		public int m_y;
		public int m_width;
		public int m_height;
		public int m_paddingLeft;
		public int m_paddingRight;
		public int m_paddingTop;
		public int m_paddingBottom;
		public int m_originalWidth;
		public int m_originalHeight;
		public int m_yOffset;

		public UISpriteData ToUISpriteData()
		{
			UISpriteData sd = new UISpriteData();
			sd.name = m_spriteName ?? m_nodeName;
			sd.x = m_x;
			sd.y = m_y;
			sd.width = m_width;
			sd.height = m_height;
			sd.paddingLeft = m_paddingLeft;
			sd.paddingRight = m_paddingRight;
			sd.paddingTop = m_paddingTop;
			sd.paddingBottom = m_paddingBottom;
			return sd;
		}
	}

	// A still sprite: one sprite of the atlas it sits under.
	public class SpriteData : EditableDataObject
	{
		public int m_frameIndex;
		TextureAtlasData m_atlas;

		public TextureAtlasData textureAtlasData
		{
			get { return m_atlas; }
		}

		public UISpriteData uiSpriteData
		{
			get { return m_atlas.m_uiSpriteDatas[m_frameIndex]; }
		}

		public override void PostLoad(Transform parent)
		{
			m_atlas = GetAncestor(typeof(TextureAtlasData)) as TextureAtlasData;
			base.PostLoad(parent);
		}
	}

	// An animation: a run of frames of the atlas it sits under, numFramesPerFacing frames for each facing.
	public class SpriteAnimData : EditableDataObject
	{
		public enum AnimType
		{
			kBasic,
			kDeltaFromFirstFrame,
			kDeltaFromBase,
		}

		public AnimType m_animType = AnimType.kBasic;
		public SpriteAnimData m_baseAnim;
		public int m_firstFrameIndex;
		public int m_numFrames = 1;
		public int m_numFacings = 1;
		public int m_numLoops = 0;
		public int m_leadInFrames = 0;
		public FixedPoint m_frameRate = (FixedPoint)15;
		public List<AnimEvent> m_animEvents = new List<AnimEvent>();
		public List<AnimCollision> m_animCollisions = new List<AnimCollision>();
		TextureAtlasData m_atlas;

		public override bool Registerable
		{
			get { return true; }
		}

		public TextureAtlasData textureAtlasData
		{
			get { return m_atlas; }
		}

		public int numFramesPerFacing
		{
			get { return m_numFrames / Mathf.Max(1, m_numFacings); }
		}

		public AtlasSpriteData GetFrame(int frame)
		{
			return m_atlas.m_atlasSprites[m_firstFrameIndex + frame];
		}

		public UISpriteData GetuiSpriteData(int frame)
		{
			return m_atlas.m_uiSpriteDatas[m_firstFrameIndex + frame];
		}

		public override void PostLoad(Transform parent)
		{
			m_atlas = GetAncestor(typeof(TextureAtlasData)) as TextureAtlasData;
			m_animEvents.AddRange(GetChildrenOfType<AnimEvent>());
			m_animCollisions.AddRange(GetChildrenOfType<AnimCollision>());
			base.PostLoad(parent);
		}
	}

	// Something that happens during an animation (a launch, a hit), from m_startFrame for m_durationFrames.
	public class AnimEvent : EditableDataObject
	{
		public int m_startFrame;
		public int m_durationFrames = 1;
	}

	// An animation event with a position for each facing.
	public class AnimEventWithPosition : AnimEvent
	{
		public Int2[] m_positions = new Int2[0];
	}

	// The touch area of an animation, as a mesh.
	public class AnimCollision : EditableDataObject
	{
		public Vector3[] m_collisVerts = new Vector3[0];
		public int[] m_collisTriangles = new int[0];
	}

	// A curve of values over a lifetime (0..1): m_times[i] has m_values[i], straight lines between.
	public class AnimCurveData : EditableDataObject
	{
		public float[] m_times = new float[0];
		public float[] m_values = new float[0];

		public float Evaluate(float t)
		{
			if (m_times.Length == 0)
				return 1f;
			float f;
			int i = Key(m_times, t, out f);
			return Mathf.Lerp(m_values[i], m_values[Mathf.Min(i + 1, m_values.Length - 1)], f);
		}

		// The key t is at or past (0 before the first) and how far t is on to the next key.
		public static int Key(float[] times, float t, out float f)
		{
			f = 0f;
			if (t <= times[0])
				return 0;
			for (int i = 1; i < times.Length; ++i)
			{
				if (t <= times[i])
				{
					float span = times[i] - times[i - 1];
					f = span > 0f ? (t - times[i - 1]) / span : 1f;
					return i - 1;
				}
			}
			return times.Length - 1;
		}
	}

	// Reads an AnimCurveData over a lifetime, its 0..1 values scaled between min and max.
	public class AnimCurveIterator
	{
		AnimCurveData m_curve;
		float m_min;
		float m_max;

		public void Init(AnimCurveData curve, float min, float max)
		{
			m_curve = curve;
			m_min = min;
			m_max = max;
		}

		public float GetFirstValue()
		{
			return GetNextValue(0f);
		}

		public float GetNextValue(float normTime)
		{
			float v = m_curve != null ? m_curve.Evaluate(normTime) : 1f;
			return Mathf.Lerp(m_min, m_max, v);
		}
	}

	// A curve of colours over a lifetime (0..1).
	public class ColorCurveData : EditableDataObject
	{
		public float[] m_times = new float[0];
		public Color[] m_colors = new Color[0];

		public Color Evaluate(float t)
		{
			if (m_times.Length == 0)
				return Color.white;
			float f;
			int i = AnimCurveData.Key(m_times, t, out f);
			return Color.Lerp(m_colors[i], m_colors[Mathf.Min(i + 1, m_colors.Length - 1)], f);
		}
	}

	public class ColorCurveIterator
	{
		ColorCurveData m_curve;

		public void Init(ColorCurveData curve)
		{
			m_curve = curve;
		}

		public Color GetFirstValue()
		{
			return GetNextValue(0f);
		}

		public Color GetNextValue(float normTime)
		{
			return m_curve != null ? m_curve.Evaluate(normTime) : Color.white;
		}
	}

	// IDs of the achievements (achievement table) the battle flags as they happen (CPlayer.FlagAchievement).
	public static class TrackerAchievements_Param_achievement_id
	{
		public const int first_timecat_encounter = 20;
		public const int be_like_mother_teresa = 21;
	}
}
