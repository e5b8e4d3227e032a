/*
 * Passes Round(2 / local x scale) to the global screen setup on Start; a scale of 0.5 gives 4.
 */
using UnityEngine;

public class ReferenceScreenInitializer : MonoBehaviour
{
	private void Start()
	{
		var idealScreenSize = (int)Mathf.Round(2.0f / transform.localScale.x);

		GeneralGlobalVariables.s_generalGLobalVariables.SetUpScreen(idealScreenSize);
	}
}
