using UnityEngine;
using P31;

/// <summary>
/// A Unity component; Start and Update are engine callbacks with no logic.
/// </summary>
public class DieBehavior: MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
