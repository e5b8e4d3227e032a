using UnityEngine;
using DataEditor;

namespace EngineData
{
	// One of the player's progress flags (a tutorial step done, a building's level, a high score...):
	// a number kept on the device under the flag's name (until first saved: the player's value from the server, else the value its data gives),
	// written when SaveData is called, on the device and, when it changed, on the player's account (SaveQuestFlag.php).
	public class QuestFlagData : EditableDataObject
	{
		const string c_prefsPrefix = "QuestFlag.";
		int m_value = 0;
		int m_savedValue = 0;

		public override bool Registerable
		{
			get { return true; }
		}

		public override void PostLoad(Transform parent)
		{
			m_value = PlayerPrefs.GetInt(c_prefsPrefix + m_nodeName, PlayerDatatableManager.Singleton.GetQuestFlag(m_nodeName, m_value));
			m_savedValue = m_value;
			base.PostLoad(parent);
		}

		public bool GetBool() { return m_value != 0; }
		public void SetBool(bool v) { m_value = v ? 1 : 0; }
		public byte GetByte() { return (byte)m_value; }
		public void SetByte(byte value) { m_value = value; }
		public int GetInt() { return m_value; }
		public void SetInt(int value) { m_value = value; }
		public int GetVal() { return m_value; }
		public void SetVal(int value) { m_value = value; }

		public void SaveData()
		{
			PlayerPrefs.SetInt(c_prefsPrefix + m_nodeName, m_value);
			PlayerPrefs.Save();
			if (m_value != m_savedValue && IMGameFace.Online && WWWManager.Singleton != null)
			{
				m_savedValue = m_value;
				WWWForm form = new WWWForm();
				form.AddField("name", m_nodeName);
				form.AddField("value", m_value);
				WWWManager.Singleton.StartCoroutine(WWWManager.Singleton.CR_WWWRequest(IMGameFace.m_gameServerURL + "SaveQuestFlag.php", form, WWWManager.Singleton.GetWebRequestInstance()));
			}
		}
	}

	// The set of quest flags, its children; loaded with its project.
	public class QuestFlagsData : EditableDataObject
	{
		bool m_dataLoaded = false;

		public bool DataLoaded
		{
			get { return m_dataLoaded; }
		}

		public override void PostLoad(Transform parent)
		{
			base.PostLoad(parent);
			m_dataLoaded = true;
		}

		public bool GetQuestBool(string name)
		{
			QuestFlagData flag = FindDescendent(name) as QuestFlagData;
			return flag != null && flag.GetBool();
		}

		public void SaveData()
		{
			foreach (QuestFlagData flag in GetDescendentsOfType<QuestFlagData>())
			{
				flag.SaveData();
			}
		}
	}
}
