using DataEditor;

/// <summary>
/// Current sample of a walk along a path, stored in fixed-point types.
/// </summary>
public class PathingInfo
{
    public int m_currentSegmentIndex;
    public FixedPoint m_segmentT;
    public FixedPoint m_leftWidth;
    public FixedPoint m_rightWidth;
    public Fixed2 m_point;
    public Fixed2 m_tangent;
    public bool m_endReached;
    public FixedPoint m_pathVal; //the scaled distance
    public FixedPoint m_pathDist; //the distance along the path
}
