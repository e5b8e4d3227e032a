/*
 * Per-point width and length data for a Bezier path, with fixed-point fields.
 */
using UnityEngine;

namespace DataEditor
{
    public class BezierPointInfo
    {
        public FixedPoint m_leftWidth; //width
        public FixedPoint m_rightWidth; //width
        public FixedPoint m_segLength;
        public FixedPoint m_priorLength;
        public FixedPoint m_parameter; //[0,1]
        public FixedPoint m_fractionOfWhole; //[0,1]
    }
}
