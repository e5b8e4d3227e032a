/*
 * Pairs a project location with a level index as editable data.
 */
using UnityEngine;

namespace RalveZo
{
    public class LiveEventLevelPreview : DataEditor.EditableDataObject
    {
        public string m_projectLocation;
        public int m_levelIndex;
    }
}
