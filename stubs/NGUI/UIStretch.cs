// Stands in for NGUI's UIStretch: keeps the widget on its object as large as the screen (an overlay that covers it).
using UnityEngine;

public class UIStretch : MonoBehaviour
{
	public enum Style
	{
		None,
		Horizontal,
		Vertical,
		Both,
	}

	public Style style = Style.Both;

	void Start()
	{
		Update();
	}

	void Update()
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w == null)
		{
			return;
		}
		if (style == Style.Horizontal || style == Style.Both)
		{
			w.width = Screen.width;
		}
		if (style == Style.Vertical || style == Style.Both)
		{
			w.height = Screen.height;
		}
	}
}
