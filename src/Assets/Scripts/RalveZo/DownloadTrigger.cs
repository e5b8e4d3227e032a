/*
 * Data object carrying one quest flag reference for downloads.
 */
using DataEditor;
using EngineData;
using UnityEngine;

namespace RalveZo
{
	public class DownloadTrigger : EditableDataObject
	{
		public QuestFlagData m_downloadFlag;
	}
}
