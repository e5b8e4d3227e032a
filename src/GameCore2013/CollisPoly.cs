using UnityEngine;
using DataEditor;

/// <summary>
/// Collision geometry data; m_collisTriangles indexes into m_collisVerts.
/// </summary>
public class CollisPoly : EditableDataObject
{
    public int[] m_collisTriangles;		//	a series of vertex indices
    public Vector3[] m_collisVerts;		//	defines the collis polygons, which have to be generated in the editor.

    public CollisPoly()
    { }

    public override bool Registerable {
        get { return true; }
    }
}
