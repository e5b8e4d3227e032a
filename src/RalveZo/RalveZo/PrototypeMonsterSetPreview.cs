/*
 * Pairs a project location with an affinity index as editable data.
 */
using UnityEngine;

namespace RalveZo
{
    public class PrototypeMonsterSetPreview : DataEditor.EditableDataObject
    {
        public string m_projectLocation;
        public int m_affinityIndex;
    }
}
