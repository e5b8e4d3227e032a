/*
 * Pairs a map radius position with a HelpData title-and-text entry.
 */
using UnityEngine;

namespace RalveZo
{    
	public class MapHelp : DataEditor.EditableDataObject
	{
		public MapRadius m_helpPosition;
		public HelpData m_helpEntry;
	}
}
