using UnityEngine;

/** Small helpers for the UI: sprites, textures, and copies of prefab items. */
public static class CUtilFunctions
{
	/** Shows the sprite by name, switching to the window atlas that holds it when its own does not. */
	public static void SetSprite(UISprite sprite, string spriteName, bool makePixelPerfect = false)
	{
		if (sprite == null)
		{
			return;
		}
		if ((sprite.atlas == null || sprite.atlas.GetSprite(spriteName) == null) && CWindowManager.Singleton != null && CWindowManager.Singleton.m_atlases != null)
		{
			foreach (UIAtlas atlas in CWindowManager.Singleton.m_atlases)
			{
				if (atlas != null && atlas.GetSprite(spriteName) != null)
				{
					sprite.atlas = atlas;
					break;
				}
			}
		}
		sprite.spriteName = spriteName;
		if (makePixelPerfect)
		{
			sprite.MakePixelPerfect();
		}
	}

	public static void SetUITexture(UITexture uiTexture, Texture texture, bool makePixelPerfect = true)
	{
		if (uiTexture == null)
		{
			return;
		}
		uiTexture.mainTexture = texture;
		if (makePixelPerfect)
		{
			uiTexture.MakePixelPerfect();
		}
	}

	/** A copy of the object beside it, under the same parent. */
	public static GameObject InstantiateSharedParent(GameObject original)
	{
		GameObject copy = Object.Instantiate(original) as GameObject;
		copy.transform.parent = original.transform.parent;
		copy.transform.localPosition = original.transform.localPosition;
		copy.transform.localRotation = original.transform.localRotation;
		copy.transform.localScale = original.transform.localScale;
		return copy;
	}

	public static GameObject InstantiateAsChild(Transform parent, GameObject prefab)
	{
		GameObject copy = Object.Instantiate(prefab) as GameObject;
		ParentAndZeroTransforms(copy, parent);
		return copy;
	}

	public static void ParentAndZeroTransforms(this GameObject child, GameObject parent)
	{
		ParentAndZeroTransforms(child, parent.transform);
	}

	public static void ParentAndZeroTransforms(GameObject child, Transform parent)
	{
		child.transform.parent = parent;
		child.transform.localPosition = Vector3.zero;
		child.transform.localRotation = Quaternion.identity;
		child.transform.localScale = Vector3.one;
	}

	/** After a move to another parent, the widgets find their new panel. */
	public static void UpdateWidgetsPanel(GameObject go)
	{
		foreach (UIWidget widget in go.GetComponentsInChildren<UIWidget>(true))
		{
			widget.ParentHasChanged();
		}
	}

	/** The nearest component of the type on the object or above it. */
	public static T GetAncestor<T>(GameObject go) where T : Component
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T found = t.GetComponent<T>();
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}
}
