// Stands in for the Idolytics analytics plugin behind m_idolytics: tagged events are logged, not sent.
using UnityEngine;

public class Idolytics : MonoBehaviour
{
	public void tagEventWithAttributes(string eventName, string attributeName, string attributeValue)
	{
		Debug.Log("Idolytics " + eventName + ": " + attributeName + " = " + attributeValue);
	}
}
