/*
 * Editable data record pairing a fixed-point map position with a fixed-point radius.
 */
using DataEditor;
using EngineData;

namespace RalveZo
{
    public class MapRadius : EditableDataObject
    {
        public Fixed2    m_position;
        public FixedPoint m_radius;
        
        public override bool Registerable
        {
            get  { return true; }
        }
    }
}
