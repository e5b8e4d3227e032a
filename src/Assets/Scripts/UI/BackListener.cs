using UnityEngine;
using System.Collections.Generic;

/** What the device's back key does while this object's window is the current one (run by CWindowManager). */
public class BackListener : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
}
