// Stands in for NGUI's drawing side: UIRect, UIWidget, UISprite, UILabel, UITexture, UIPanel, UIRoot, UIAnchor, UIAtlas, UIFont, UISpriteData, UIDrawCall.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UIRect : MonoBehaviour
{
	[SerializeField] protected float mAlpha = 1f;

	public Transform cachedTransform { get { return transform; } }
	public GameObject cachedGameObject { get { return gameObject; } }

	public virtual float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	// The alpha it is drawn with: its own times that of the rect it sits in.
	public virtual float finalAlpha
	{
		get
		{
			UIRect p = parentRect;
			return p != null ? p.finalAlpha * alpha : alpha;
		}
	}

	public UIRect parentRect
	{
		get
		{
			for (Transform t = transform.parent; t != null; t = t.parent)
			{
				UIRect r = t.GetComponent<UIRect>();
				if (r != null) return r;
			}
			return null;
		}
	}

	public virtual void ParentHasChanged() { mAlpha = Mathf.Clamp01(mAlpha); }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;
	[SerializeField] protected Material mMat;
	[SerializeField] protected Shader mShader;
	[SerializeField] protected Texture mTexture;
	public bool autoResizeBoxCollider;

	protected bool mChanged = true;
	protected UIPanel mPanel;
	bool mVisibleByPanel = true;
	Vector3 mLastPos, mLastScale;
	protected BetterList<Vector3> mVerts = new BetterList<Vector3>();
	protected BetterList<Vector2> mUvs = new BetterList<Vector2>();
	protected BetterList<Color32> mCols = new BetterList<Color32>();

	public Color color { get { return mColor; } set { if (mColor != value) { mColor = value; mChanged = true; } } }
	public override float alpha { get { return mColor.a; } set { Color c = mColor; c.a = Mathf.Clamp01(value); color = c; } }
	public virtual int width { get { return mWidth; } set { value = Mathf.Max(0, value); if (mWidth != value) { mWidth = value; mChanged = true; } } }
	public virtual int height { get { return mHeight; } set { value = Mathf.Max(0, value); if (mHeight != value) { mHeight = value; mChanged = true; } } }
	public int depth { get { return mDepth; } set { if (mDepth != value) { mDepth = value; mChanged = true; } } }
	public Pivot pivot { get { return mPivot; } set { if (mPivot != value) { mPivot = value; mChanged = true; } } }
	public virtual Material material { get { return mMat; } set { mMat = value; mChanged = true; } }
	public virtual Shader shader { get { return mShader; } set { mShader = value; mChanged = true; } }
	public virtual Texture mainTexture { get { return mTexture; } set { mTexture = value; mChanged = true; } }

	public UIPanel panel
	{
		get { if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(gameObject); return mPanel; }
		set { mPanel = value; }
	}

	// Depth across panels: the panel's depth weighs a thousand widget depths.
	public int raycastDepth { get { UIPanel p = panel; return p != null ? p.depth * 1000 + mDepth : mDepth; } }

	public bool isVisible { get { return enabled && mVisibleByPanel && finalAlpha > 0.001f; } }

	// Where the pivot sits inside the rectangle: (0,0) bottom-left to (1,1) top-right.
	public Vector2 pivotOffset
	{
		get
		{
			int i = (int)mPivot;
			return new Vector2((i % 3) * 0.5f, 1f - (i / 3) * 0.5f);
		}
	}

	// The rectangle in local space: left, bottom, right, top.
	public virtual Vector4 drawingDimensions
	{
		get
		{
			Vector2 o = pivotOffset;
			float x0 = -o.x * mWidth, y0 = -o.y * mHeight;
			return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
		}
	}

	public Vector3[] worldCorners
	{
		get
		{
			Vector4 d = drawingDimensions;
			Transform t = transform;
			return new Vector3[] {
				t.TransformPoint(new Vector3(d.x, d.y, 0f)), t.TransformPoint(new Vector3(d.x, d.w, 0f)),
				t.TransformPoint(new Vector3(d.z, d.w, 0f)), t.TransformPoint(new Vector3(d.z, d.y, 0f)) };
		}
	}

	public virtual void MarkAsChanged() { mChanged = true; }

	public override void ParentHasChanged()
	{
		base.ParentHasChanged();
		mPanel = null;
		mChanged = true;
	}

	public void ResizeCollider() { NGUITools.UpdateWidgetCollider(gameObject); }

	public virtual void MakePixelPerfect()
	{
		Vector3 p = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
	}

	public bool UpdateVisibility(bool visibleByPanel)
	{
		if (mVisibleByPanel == visibleByPanel) return false;
		mVisibleByPanel = visibleByPanel;
		mChanged = true;
		return true;
	}

	// True when the widget moved or scaled since the last call.
	public bool UpdateTransform(int frame)
	{
		Vector3 p = transform.position, s = transform.lossyScale;
		if (p == mLastPos && s == mLastScale) return false;
		mLastPos = p;
		mLastScale = s;
		mChanged = true;
		return true;
	}

	// Rebuilds the geometry when something changed; true when it did.
	public bool UpdateGeometry(int frame)
	{
		if (!mChanged) return false;
		mChanged = false;
		mVerts.Clear();
		mUvs.Clear();
		mCols.Clear();
		if (isVisible) OnFill(mVerts, mUvs, mCols);
		return true;
	}

	public void WriteToBuffers(BetterList<Vector3> v, BetterList<Vector2> u, BetterList<Color32> c, BetterList<Vector3> n, BetterList<Vector4> t)
	{
		for (int i = 0; i < mVerts.size; ++i)
		{
			v.Add(mVerts[i]);
			u.Add(mUvs[i]);
			c.Add(mCols[i]);
		}
	}

	protected virtual void OnUpdate()
	{
		if (autoResizeBoxCollider && mChanged) ResizeCollider();
	}

	// A plain widget is an invisible rectangle: it adds no geometry.
	public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols) { }

	protected void FillQuad(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, Vector4 v, Rect uv)
	{
		verts.Add(new Vector3(v.x, v.y, 0f));
		verts.Add(new Vector3(v.x, v.w, 0f));
		verts.Add(new Vector3(v.z, v.w, 0f));
		verts.Add(new Vector3(v.z, v.y, 0f));
		uvs.Add(new Vector2(uv.xMin, uv.yMin));
		uvs.Add(new Vector2(uv.xMin, uv.yMax));
		uvs.Add(new Vector2(uv.xMax, uv.yMax));
		uvs.Add(new Vector2(uv.xMax, uv.yMin));
		Color c = mColor;
		c.a = finalAlpha;
		Color32 c32 = c;
		for (int i = 0; i < 4; ++i) cols.Add(c32);
	}

	protected virtual void OnEnable() { mChanged = true; }

	protected virtual void Update()
	{
		OnUpdate();
		UpdateTransform(Time.frameCount);
		UpdateGeometry(Time.frameCount);
	}
}

public class UISpriteData
{
	public string name = "Sprite";
	public int x, y, width, height;
	public int borderLeft, borderRight, borderTop, borderBottom;
	public int paddingLeft, paddingRight, paddingTop, paddingBottom;
}

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();
	public Material spriteMaterial;
	public bool premultipliedAlpha;

	public Texture texture { get { return spriteMaterial != null ? spriteMaterial.mainTexture : null; } }

	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (UISpriteData sd in spriteList)
			if (sd.name == name) return sd;
		return null;
	}
}

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;
	[SerializeField] float mFillAmount = 1f;
	protected UISpriteData mSprite;
	protected Rect mOuterUV = new Rect(0f, 0f, 1f, 1f);
	protected Rect mInnerUV = new Rect(0f, 0f, 1f, 1f);

	public UIAtlas atlas { get { return mAtlas; } set { if (mAtlas != value) { mAtlas = value; mSprite = null; mChanged = true; } } }
	public string spriteName { get { return mSpriteName; } set { if (mSpriteName != value) { mSpriteName = value; mSprite = null; mChanged = true; } } }
	public float fillAmount { get { return mFillAmount; } set { value = Mathf.Clamp01(value); if (mFillAmount != value) { mFillAmount = value; mChanged = true; } } }

	public override Material material { get { return mAtlas != null ? mAtlas.spriteMaterial : base.material; } }
	public override Texture mainTexture { get { return mAtlas != null ? mAtlas.texture : base.mainTexture; } }

	public UISpriteData GetAtlasSprite()
	{
		if (mSprite == null && mAtlas != null) mSprite = mAtlas.GetSprite(mSpriteName);
		return mSprite;
	}

	public void SetAtlasSprite(UISpriteData sp)
	{
		mChanged = true;
		mSprite = sp;
		if (sp != null) mSpriteName = sp.name;
	}

	public override void MakePixelPerfect()
	{
		UISpriteData sp = GetAtlasSprite();
		if (sp != null)
		{
			width = sp.width + sp.paddingLeft + sp.paddingRight;
			height = sp.height + sp.paddingTop + sp.paddingBottom;
		}
		base.MakePixelPerfect();
	}

	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		UISpriteData sp = GetAtlasSprite();
		Texture tex = mainTexture;
		if (sp != null && tex != null)
		{
			mOuterUV = NGUIMath.ConvertToTexCoords(new Rect(sp.x, sp.y, sp.width, sp.height), tex.width, tex.height);
			mInnerUV = NGUIMath.ConvertToTexCoords(new Rect(sp.x + sp.borderLeft, sp.y + sp.borderTop,
				sp.width - sp.borderLeft - sp.borderRight, sp.height - sp.borderTop - sp.borderBottom), tex.width, tex.height);
		}
		Vector4 v = drawingDimensions;
		Rect uv = mOuterUV;
		if (mFillAmount < 1f)
		{
			v.z = v.x + (v.z - v.x) * mFillAmount;
			uv.width *= mFillAmount;
		}
		FillQuad(verts, uvs, cols, v, uv);
	}
}

public class UIFont : MonoBehaviour
{
	public int defaultSize = 16;
}

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	// Turns a language key into its text; by default the game's IdolLanguage.Get.
	public static Func<string, string> localize;

	[SerializeField] string mText = "";
	[SerializeField] UIFont mFont;
	[SerializeField] int mFontSize = 16;
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] string mKey;
	public bool applyGradient;

	public string text
	{
		get { return mText; }
		set
		{
			value = value ?? "";
			if (mText == value) return;
			mText = value;
			mChanged = true;
			if (mOverflow == Overflow.ResizeFreely || mOverflow == Overflow.ResizeHeight) FitToText();
		}
	}

	// The language key whose text the label shows.
	public string textKey
	{
		get { return mKey; }
		set { mKey = value; text = Localize(value); }
	}

	public UIFont font { get { return mFont; } set { mFont = value; if (value != null) mFontSize = value.defaultSize; mChanged = true; } }
	public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Max(1, value); mChanged = true; } }
	public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; if (value == Overflow.ResizeFreely || value == Overflow.ResizeHeight) FitToText(); mChanged = true; } }

	public Vector2 printedSize { get { UpdateNGUIText(); return NGUIText.CalculatePrintedSize(mText); } }

	public void UpdateNGUIText()
	{
		NGUIText.fontSize = mFontSize;
	}

	void FitToText()
	{
		Vector2 size = printedSize;
		if (mOverflow == Overflow.ResizeFreely) mWidth = Mathf.CeilToInt(size.x);
		mHeight = Mathf.Max(mFontSize, Mathf.CeilToInt(size.y));
	}

	public override void MakePixelPerfect()
	{
		FitToText();
		base.MakePixelPerfect();
	}

	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		if (!string.IsNullOrEmpty(mText)) FillQuad(verts, uvs, cols, drawingDimensions, new Rect(0f, 0f, 1f, 1f));
	}

	static bool sLookedUp;

	static string Localize(string key)
	{
		if (string.IsNullOrEmpty(key)) return "";
		if (localize == null && !sLookedUp)
		{
			sLookedUp = true;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType("IdolLanguage");
				MethodInfo m = t != null ? t.GetMethod("Get", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null) : null;
				if (m != null) { localize = (Func<string, string>)Delegate.CreateDelegate(typeof(Func<string, string>), m); break; }
			}
		}
		return localize != null ? localize(key) : key;
	}
}

public class UITexture : UIWidget
{
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);

	public override void MakePixelPerfect()
	{
		Texture tex = mainTexture;
		if (tex != null)
		{
			width = tex.width;
			height = tex.height;
		}
		base.MakePixelPerfect();
	}

	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		if (mainTexture != null) FillQuad(verts, uvs, cols, drawingDimensions, uvRect);
	}
}

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping { None, ConstrainButDontClip, SoftClip, AlphaClip }

	public bool DoubleBuffered;
	public Material baseMaterial;
	public Texture mainTexture;
	public Shader shader;
	public int renderQueue;
	public UIPanel manager;
	public Vector3[] verts = new Vector3[0];
	public Vector2[] uvs = new Vector2[0];
	public Color32[] cols = new Color32[0];

	public void Set(BetterList<Vector3> v, BetterList<Vector3> n, BetterList<Vector4> t, BetterList<Vector2> u, BetterList<Color32> c)
	{
		verts = new Vector3[v.size];
		uvs = new Vector2[v.size];
		cols = new Color32[v.size];
		for (int i = 0; i < v.size; ++i)
		{
			verts[i] = v[i];
			uvs[i] = u[i];
			cols[i] = c[i];
		}
	}
}

public class UIPanel : UIRect
{
	public List<UIWidget> widgets = new List<UIWidget>();
	public List<UIDrawCall> drawCalls = new List<UIDrawCall>();
	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
	public int startingRenderQueue = 3000;
	public bool alwaysOnScreen;

	[SerializeField] int mDepth;
	[SerializeField] Vector4 mClipRange = Vector4.zero;
	[SerializeField] Vector2 mClipOffset = Vector2.zero;
	protected float mUpdateTime;
	Vector3 mMin, mMax;

	public int depth { get { return mDepth; } set { mDepth = value; } }
	public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }
	public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }
	public Vector4 clipRange
	{
		get { return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w); }
		set { mClipRange = new Vector4(value.x - mClipOffset.x, value.y - mClipOffset.y, value.z, value.w); }
	}

	public virtual void Awake() { mUpdateTime = RealTime.time; }

	protected virtual void OnDisable()
	{
		foreach (UIDrawCall dc in drawCalls)
			if (dc != null) dc.gameObject.SetActive(false);
		drawCalls.Clear();
	}

	public override void ParentHasChanged()
	{
		base.ParentHasChanged();
		Refresh();
	}

	// Gathers again the widgets this panel draws and redraws them.
	public void Refresh()
	{
		Gather();
		foreach (UIWidget w in widgets) w.MarkAsChanged();
	}

	void Gather()
	{
		widgets.Clear();
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true))
		{
			w.panel = null;
			if (w.panel == this) widgets.Add(w);
		}
		widgets.Sort((a, b) => a.depth.CompareTo(b.depth));
	}

	// The clip region's corners in world space.
	protected void UpdateTransformMatrix()
	{
		Vector4 c = clipRange;
		mMin = transform.TransformPoint(new Vector3(c.x - c.z * 0.5f, c.y - c.w * 0.5f, 0f));
		mMax = transform.TransformPoint(new Vector3(c.x + c.z * 0.5f, c.y + c.w * 0.5f, 0f));
	}

	// Widgets are drawn on the panel's layer.
	protected void UpdateLayers()
	{
		int layer = gameObject.layer;
		foreach (UIWidget w in widgets)
			if (w != null && w.gameObject.layer != layer) w.gameObject.layer = layer;
	}

	// Clipped panels hide the widgets that lie wholly outside their region.
	protected virtual void UpdateSelf()
	{
		mUpdateTime = RealTime.time;
		UpdateTransformMatrix();
		Gather();
		UpdateLayers();
		bool clip = !alwaysOnScreen && clipping != UIDrawCall.Clipping.None && mClipRange.z > 0f && mClipRange.w > 0f;
		foreach (UIWidget w in widgets)
		{
			bool inside = true;
			if (clip)
			{
				Vector3[] c = w.worldCorners;
				inside = c[2].x >= mMin.x && c[0].x <= mMax.x && c[2].y >= mMin.y && c[0].y <= mMax.y;
			}
			w.UpdateVisibility(inside);
		}
	}

	protected virtual void LateUpdate() { UpdateSelf(); }
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;

	// UI units per screen pixel: the UI is laid out manualHeight tall whatever the screen.
	public float pixelSizeAdjustment { get { return Screen.height > 0 ? (float)manualHeight / Screen.height : 1f; } }

	public static float GetPixelSizeAdjustment(GameObject go)
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(go);
		return root != null ? root.pixelSizeAdjustment : 1f;
	}
}

public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Side side = Side.Center;
}
