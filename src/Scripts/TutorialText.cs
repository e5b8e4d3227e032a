using UnityEngine;

/// <summary>
/// Tags a panel with the tutorial step it belongs to; it has no behaviour of its own.
/// </summary>
public class TutorialText : MonoBehaviour 
{
    // which step of the tutorial is this panel used for
    public int m_tutorialStep;

	// Use this for initialization
	private void Start () 
    {
	}

	// Update is called once per frame
	private void Update () 
    {
	}
}
