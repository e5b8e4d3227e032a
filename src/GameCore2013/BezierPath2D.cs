/*
 * Evaluates a piecewise cubic Bezier path in fixed-point math and moves objects along it by
 * distance. PostLoad must run before any query: it measures each segment by summing chords and
 * fills the per-segment prior length, length, start parameter and share of the whole. GetPoint,
 * GetPointAndTangent and DistanceToParameter use those values to turn a whole-path parameter or a
 * distance into a segment and a local t. InitPathInfo and GetNextPoint advance a shared
 * PathingInfo along the segments and can hand it on to a connected path, returning whichever path
 * now owns it.
 */
using System;
using DataEditor;
using UnityEngine;

public class BezierPath2D : EditableDataObject
{
    public Fixed2[] m_points;			//	control points.  every 3rd point is the end of the segment.  first and fourth points of every four form the main segment, while points 2 and 3 form the outer control.
    /// <summary>
    /// Has one entry per segment plus a final terminal entry with zero length and parameter one, so
    /// the segment count is Length-1.
    /// </summary>
    public BezierPointInfo[] m_pointInfo;		//	per segment info
    /// <summary>
    /// Path to continue onto when GetNextPoint runs past the end, or null if the end is final; the
    /// next two fields give the segment index and local t to resume at on it.
    /// </summary>
    public BezierPath2D m_connectsTo;
    public int m_connectedCurveIndex;
    public FixedPoint m_connectedCurveParameter;
    public FixedPoint m_pathLength;				//	total size of the path

    public Fixed2 GetPoint( FixedPoint t )
    {
        for( int i = 0 ; i < m_pointInfo.Length - 1 ; i++ )
        {
            // The upper bound is exclusive except on the last segment, so a t of exactly one still
            // returns the end point; a t outside 0..1 falls through to zero.
            if( t >= m_pointInfo[i].m_parameter && ( t < m_pointInfo[i+1].m_parameter || ( i == m_pointInfo.Length - 2 && t == m_pointInfo[i+1].m_parameter ) ) )
            {
                // Local t is rescaled by the segment's share of the length: with segment lengths
                // 30 and 10, the parameters are 0, 0.75 and 1, so t 0.8 picks segment 1 at
                // (0.8-0.75)/0.25 = 0.2, using points 3 to 6.
                return CalculateBezierPoint( ( t - m_pointInfo[i].m_parameter ) / m_pointInfo[i].m_fractionOfWhole, i * 3 );
            }
        }
        return Fixed2.zero;
    }

    public Fixed2 GetPointAndTangent( FixedPoint t, out Fixed2 tan )
    {
        for( int i = 0 ; i < m_pointInfo.Length - 1 ; i++ )
        {
            // Unlike GetPoint, a t of exactly one matches no segment here, so both outputs come
            // back zero.
            if( t >= m_pointInfo[i].m_parameter && t < m_pointInfo[i+1].m_parameter )
            {
                Fixed2 pt = CalculateBezierPoint( ( t - m_pointInfo[i].m_parameter ) / m_pointInfo[i].m_fractionOfWhole, i*3 );
                tan = CalculateBezierTangent( ( t - m_pointInfo[i].m_parameter ) / m_pointInfo[i].m_fractionOfWhole, i * 3 );
                return pt;
            }
        }

        tan = Fixed2.zero;
        return Fixed2.zero;
    }

    public FixedPoint DistanceToParameter( FixedPoint distance )
    {
        int idx = 0;
        // Subtracts whole segment lengths until the rest fits: with lengths 30 and 10, a distance
        // of 35 leaves 5 in segment 1 and gives 0.75 + 5/10*0.25 = 0.875.
        while( m_pointInfo[idx].m_segLength < distance )
        {
            distance -= m_pointInfo[idx].m_segLength;
            idx++;
        }
        return m_pointInfo[idx].m_parameter + distance/m_pointInfo[idx].m_segLength * m_pointInfo[idx].m_fractionOfWhole;
    }

    public void InitPathInfo( PathingInfo info, FixedPoint startDist )
    {
        info.m_currentSegmentIndex = 0;
        info.m_segmentT = FixedPoint.Zero;
        info.m_endReached = false;
        info.m_pathVal = FixedPoint.Zero;
        info.m_pathDist = FixedPoint.Zero;

        GetNextPoint( info, startDist );
    }

    public BezierPath2D GetNextPoint( PathingInfo info, FixedPoint aheadDist )
    {
        //	if we're already stopped, just return the last point.
        if( info.m_endReached )
        {
            return this;
        }

        //	look from current spot in seg.
        BezierPointInfo pi = m_pointInfo[info.m_currentSegmentIndex];
        
        // Converts the current position to a distance into the segment and then adds the
        // lookahead: at t 0.5 on a 30-long segment, 20 ahead gives 35, which steps into a 10-long
        // segment at 5, so t is 0.5, pathVal is 1.5 and pathDist is 35.
        FixedPoint curLen = pi.m_segLength * info.m_segmentT;
        curLen += aheadDist;

        while( curLen > pi.m_segLength )
        {
            info.m_currentSegmentIndex++;

            if( info.m_currentSegmentIndex >= m_pointInfo.Length-1 )
            {
                //	if a path leads after this, signal that and continue.
                if( m_connectsTo != null )
                {
                    // Resumes at the connected path's stored segment and t with zero further
                    // distance; the caller must use the returned path from then on, because info's
                    // indices now refer to it.
                    info.m_segmentT = m_connectedCurveParameter;
                    info.m_currentSegmentIndex = m_connectedCurveIndex;
                    return m_connectsTo.GetNextPoint( info, FixedPoint.Zero );
                }

                //	this is a one-way path and we're at the end, so terminate.
                info.m_endReached = true;
                info.m_point = m_points[m_points.Length-1];
                // The last segment starts at point index Length-4, and its tangent at t one is
                // used.
                info.m_tangent = CalculateBezierTangent( FixedPoint.One, m_points.Length-4 );
                return this;
            }

            curLen -= pi.m_segLength;
            pi = m_pointInfo[info.m_currentSegmentIndex];
        }

        //	we're in this seg, now.
        info.m_segmentT = curLen / pi.m_segLength;

        info.m_leftWidth = pi.m_leftWidth;
        info.m_rightWidth = pi.m_rightWidth;

        info.m_point = CalculateBezierPoint( info.m_segmentT, info.m_currentSegmentIndex*3 );
        info.m_tangent = CalculateBezierTangent( info.m_segmentT, info.m_currentSegmentIndex*3 );
        info.m_tangent.Normalize();
        //	update the full size traversed
        info.m_pathVal = (FixedPoint)info.m_currentSegmentIndex + info.m_segmentT;
        //	update the length of the path we've done
        info.m_pathDist = pi.m_priorLength + pi.m_segLength * info.m_segmentT;

        return this;
    }

    public Fixed2 GetPoint( PathingInfo info )
    {
        return CalculateBezierPoint( info.m_segmentT, info.m_currentSegmentIndex*3 );
    }

    Fixed2 CalculateBezierPoint( FixedPoint t, int pointIndex )
    {
        // Bernstein form: (1-t)^3, 3(1-t)^2 t, 3(1-t)t^2 and t^3 weight the four control points.
        FixedPoint u = FixedPoint.One - t;
        FixedPoint tt = t*t;
        FixedPoint uu = u*u;

        Fixed2 ret = m_points[pointIndex] * ( uu * u );
        ret += m_points[pointIndex+1] * ( FixedPoint.Three * uu * t );
        ret += m_points[pointIndex+2] * ( FixedPoint.Three * u * tt );
        ret += m_points[pointIndex+3] * ( tt * t );
        return ret;
    }

    public Fixed2 CalculateBezierTangent( FixedPoint t, int pointIndex)
    {
        FixedPoint u = FixedPoint.One - t;
        FixedPoint tt = t*t;
        FixedPoint uu = u*u;
        FixedPoint tu = t*u;

        // This is the derivative 3(1-t)^2(P1-P0) + 6t(1-t)(P2-P1) + 3t^2(P3-P2), expanded per
        // control point; its length is not normalized.
        Fixed2 ret = m_points[pointIndex] * ( (FixedPoint)(-3) * uu );
        ret += m_points[pointIndex+1] * ( FixedPoint.Three * uu );
        ret += m_points[pointIndex+1] * ( (FixedPoint)(-6) * tu );
        ret += m_points[pointIndex+2] * ( (FixedPoint)(-3) * tt );
        ret += m_points[pointIndex+2] * ( (FixedPoint)6 * tu );
        ret += m_points[pointIndex+3] * ( FixedPoint.Three * tt );
        return ret;
    }

    //	-------------------------------------------------------------------------
    private static FixedPoint c_tStep = FixedPoint.FromInt( 1 ) / FixedPoint.FromInt( 64 );

    public override void PostLoad(Transform parent) 
    {
        base.PostLoad(parent);

        m_pathLength = FixedPoint.Zero;
        int i = 0;
        int j = 0;

        while( i < m_pointInfo.Length-1 )
        {
            Fixed2 lastPoint = m_points[j];
            FixedPoint len = FixedPoint.Zero;

            // Samples local t in steps of 1/64 and sums the chord lengths, then closes with a
            // chord to the end point; chords never exceed the arc, so lengths come out slightly
            // short.
            for( FixedPoint t = c_tStep ; t < FixedPoint.One ; t += c_tStep )
            {
                Fixed2 pt = CalculateBezierPoint( t, j );
                len += Fixed2.Distance( pt, lastPoint );

                lastPoint = pt;
            }

            //	endpoint
            Fixed2 endPoint = m_points[j+3];
            len += Fixed2.Distance( endPoint, lastPoint );

            m_pointInfo[i].m_priorLength = m_pathLength;
            m_pointInfo[i].m_segLength = len;
            m_pathLength += len;

            i++;
            j += 3;
        }

        // The terminal entry takes the full length as its prior length, so the loop below gives it
        // a parameter of one and a fraction of zero.
        BezierPointInfo ebpi = m_pointInfo[m_pointInfo.Length-1];
        ebpi.m_priorLength = m_pathLength;
        ebpi.m_segLength = FixedPoint.Zero;
        ebpi.m_parameter = FixedPoint.One;

        //	fill out parameter value too
        for( i = 0 ; i < m_pointInfo.Length ; i++ )
        {
            ebpi = m_pointInfo[i];
            ebpi.m_parameter = ebpi.m_priorLength / m_pathLength;
            ebpi.m_fractionOfWhole = ebpi.m_segLength / m_pathLength;
        }

        base.PostLoad(parent);
    }
}
