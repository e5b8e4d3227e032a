/*
 * Holds two creep paths, two camera positions, an integer x/y offset and one more creep path as
 * registerable data.
 */
using UnityEngine;

namespace RalveZo
{
    public class PrototypeData : DataEditor.EditableDataObject
    {
        public CreepPath m_path0;
        public CreepPath m_path1;
        public MapRadius m_cameraPos0;
        public MapRadius m_cameraPos1;
        public int m_xOffset;
        public int m_yOffset;
        public CreepPath m_dummyIconPath;
        public override bool Registerable { get { return true; } }
    }
}
