using UnityEngine;
using System.Collections.Generic;

/** One sound being played; it can be stopped with CAudioManager.KillSound. */
public class CAudioVoice
{
	public string m_soundName;
	public float m_endTime;
}

/** A sound chosen in the data editor, played by name; it repeats m_loopCount more times. */
[System.Serializable]
public class EditorSoundSelect
{
	public string m_soundName;
	public int m_loopCount = 0;

	/** voice -1: any free voice. */
	public CAudioVoice Play(int voice = -1)
	{
		if (CAudioManager.Singleton == null || string.IsNullOrEmpty(m_soundName))
		{
			return null;
		}
		return CAudioManager.Singleton.Play(m_soundName, m_loopCount);
	}
}

/** A sound set on a UI object. */
public class CSoundSelect : MonoBehaviour
{
	public string m_soundName;
	public int m_loopCount = 0;

	public CAudioVoice Play()
	{
		if (CAudioManager.Singleton == null || string.IsNullOrEmpty(m_soundName))
		{
			return null;
		}
		return CAudioManager.Singleton.Play(m_soundName, m_loopCount);
	}
}

/** Plays the game's sounds and music by name and keeps the voices playing until they end or are killed. */
public class CAudioManager : MonoBehaviour
{
	const float c_soundLength = 1.0f;

	static CAudioManager s_instance = null;
	public static CAudioManager Singleton { get { return s_instance; } }

	private List<CAudioVoice> m_voices = new List<CAudioVoice>();
	private CAudioVoice m_music = null;

	void Awake()
	{
		s_instance = this;
	}

	void OnDestroy()
	{
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	void Update()
	{
		m_voices.RemoveAll(v => v.m_endTime <= Time.time);
	}

	public CAudioVoice Play(string soundName, int loopCount = 0)
	{
		CAudioVoice voice = new CAudioVoice();
		voice.m_soundName = soundName;
		voice.m_endTime = Time.time + (loopCount + 1) * c_soundLength;
		m_voices.Add(voice);
		return voice;
	}

	public void PlayMusic(string musicName)
	{
		if (m_music == null || m_music.m_soundName != musicName)
		{
			m_music = new CAudioVoice();
			m_music.m_soundName = musicName;
			m_music.m_endTime = float.MaxValue;
		}
	}

	public void KillSound(CAudioVoice voice)
	{
		m_voices.Remove(voice);
	}
}
