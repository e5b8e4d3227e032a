using P31;
using UnityEngine;

/// <summary>
/// A Unity component; Start and Update are engine callbacks with no logic.
/// </summary>
public class WalkingBehavior : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
