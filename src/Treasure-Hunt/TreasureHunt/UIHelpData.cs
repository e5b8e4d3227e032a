using UnityEngine;

/// <summary>
/// Holds a help entry ID and a position offset; it has no behaviour of its own.
/// </summary>
public class UIHelpData : MonoBehaviour {

	
	public string m_helpDataID;
    public Vector2 m_positionOffset;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
