/*
 * Stores box size, grid divisions and random probe count for an object with a LightProbeGroup;
 * Start and Update are empty.
 */
using UnityEngine;

[RequireComponent(typeof(LightProbeGroup))]
public class CProbeMaster : MonoBehaviour {
    public Vector3 m_boxSize = Vector3.one;
    public Vector3 m_divisions = new Vector3(4, 4, 3);
	public int m_numRandomProbes = 32;

	[System.NonSerialized]
	public int m_numGeneratedProbes;

    void Start() {
    }

    void Update() {
    }
}
