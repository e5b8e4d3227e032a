/*
 * Lays out the children in a grid. When sorted, it recycles a fixed pool of items across a long
 * scrolling list instead. In sorted mode the first and last children are fixed end markers, and
 * the middle children are a pool that Reposition moves into a window of cells chosen from the
 * scroll position. That window is recomputed on every drag callback, and the pooled item for each
 * cell is recorded in m_currentItems. In unsorted mode every child is simply placed row by row.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Simple grid that automatically repositions itself during Update() if something has changed.
/// </summary>
[AddComponentMenu("NGUI/Interaction/GridExtended")]
	public class UIGridExtended : UIWidgetContainer
	{
		public enum Arrangement
		{
			Horizontal,
			Vertical,
		}
	public Arrangement arrangement;
    public int maxPerLine;
    public int maxLength;
    public int maxVieableLines;
    private int numPadLines;
    public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public bool animateSmoothly = false;
	public bool sorted = false;
    public UIScrollView.OnDragFinished onDragFinished;
    public delegate void OnDragging();
    public OnDragging onDragging;

    private UIScrollView m_scrollView;
		
	private bool mStarted = false;
	private bool mReposition = false;
	private bool mInitDone = false;
    private Transform m_firstChild;
    private Transform[] m_children;
    private Transform m_lastChild;
    private int numChildren;
    private int m_currentNumChildren;
    /// <summary>
    /// -1 means no window has been laid out yet; setting currentNumChildren resets it, which forces
    /// the next Reposition to lay everything out again.
    /// </summary>
    private int m_lastIdx = -1;
    public Transform[] m_currentItems;
    private bool wokeup = false;

    public Transform LastChild { get { return m_lastChild; } }
	public int currentNumChildren
	{
		get { return m_currentNumChildren;		}
		set { m_currentNumChildren = value; m_lastIdx = -1; }
	}
	
	/// <summary>
	/// Enabling the component lets Update run next frame, where it repositions and then disables
	/// itself again.
	/// </summary>
	public bool repositionNow { set {
			if( value )
			{
				mReposition = true;
				enabled = true;
			}
		}
	}
	
  void Init() 
  {
	  mInitDone = true;
  }
  void Awake()
  {
      // Both arrays are sized by maxLength, which must cover the pool and every cell index used in
      // m_currentItems.
      m_children = new Transform[maxLength];
      m_currentItems = new Transform[maxLength];

      UpdateChildren();
      wokeup = true;
  }
	void Start ()
	{
		if( !mInitDone )
		{
			Init();
		}
		
    bool smooth = animateSmoothly;
    animateSmoothly = false;
    Reposition();
    animateSmoothly = smooth;
    enabled = false;

    // Search for the scroll view and update it
    m_scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
    if (m_scrollView != null)
    {
      m_scrollView.UpdateScrollbars(true);
      m_scrollView.onDragFinished += new UIScrollView.OnDragFinished(DragFinished);
      m_scrollView.onDragging += new UIScrollView.OnDragging(Dragging);
    }
	}

    public void UpdateChildren()
    {
        Transform myTransform = transform;

        int i;
        List<Transform> children = new List<Transform>();

        for (i = 0; i < myTransform.childCount; ++i)
        {
            Transform t = myTransform.GetChild(i);

            if (t != null)
            {
                children.Add(t);
            }
        }
        if (sorted)
        {
            children.Sort(SortByName);
        }

        // The first and last children become the end markers and the rest form the pool, so at
        // least two children are needed; with none, children[0] throws.
        m_firstChild = children[0];
        i = 1;
        int count = children.Count;
        for (; i < count - 1; i++)
        {
            Transform t = children[i];
            m_children[i - 1] = t;
        }
        m_lastChild = children[count - 1];

        numChildren = children.Count - 2;
        // Rounds half of the pool's spare items beyond the visible lines, away from zero: 10
        // pooled items with 6 visible lines give (10-6+2)*0.5 = 3.
        numPadLines = (int)Math.Round((float)((numChildren - maxVieableLines + 2) * .5f), MidpointRounding.AwayFromZero);
    }

    void Update()
    {
        if (mReposition) 
        {
            Reposition();
        }
        enabled = false;
    }

    /// <summary>
    /// Comparison function used for sorting.
    /// </summary>

    static public int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name); }
	
	/// <summary>
	/// Returns an index which corresponds to the current position
	/// </summary>
	private int CalcLocationValue()
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		if( sv != null )
		{
			Bounds bounds = sv.bounds;
			Vector2 min = (Vector2)(bounds.min);
			Vector2 max = (Vector2)(bounds.max);
			
			if( arrangement == Arrangement.Horizontal )
			{
				if( max.x > min.x )
				{
                    // Converts the panel's scroll offset into a cell index, then moves it back by
                    // numPadLines so part of the pool lies before the visible cells.
                    int retVal = (int)((-panel.transform.localPosition.x - panel.clipRange.x) / cellWidth) - numPadLines;
                    m_displayIndex = Mathf.Max(0, Mathf.Min(Mathf.Max(retVal, 0), currentNumChildren - numChildren - 1));
					// Clamping to N-n-2, where N is currentNumChildren and n the pool size, keeps
					// the window below the last marker: with N 50 and n 10 the index stops at 38,
					// the pool fills cells 39 to 48 and the last marker sits at 49.
					return Mathf.Max( 0 , Mathf.Min( Mathf.Max( retVal , 0 ) , currentNumChildren-numChildren-2 )  );
				}
			}
            else
            {
                if (max.y > min.y)
                {
                    // In the vertical case, the panel's y offset grows as content scrolls up.
                    int retVal = (int)(panel.transform.localPosition.y / cellHeight) - numPadLines;
                    m_displayIndex = Mathf.Max(0, Mathf.Min(Mathf.Max(retVal, 0), currentNumChildren - numChildren - 1));
                    return Mathf.Max(0, Mathf.Min(Mathf.Max(retVal, 0), currentNumChildren - numChildren - 2));
                }
            }
			
		}
		return 0;
	}
	
	public int m_displayIndex = 0;
	
	public void Reposition ()
	{
    if (!wokeup)
    {
        return;
    }
    Transform myTransform = transform;
    int x = 0;
    int y = 0;

		if( sorted )
		{
      int i;
			
			float z = m_firstChild.localPosition.z;
			m_firstChild.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(0f, 0f, z) : new Vector3(0f, 0f, z);
          // The last marker is always at cell currentNumChildren-1, which sets the scrollable
          // extent.
          m_lastChild.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * (m_currentNumChildren - 1), 0f, z) : new Vector3(0f, -cellHeight * (m_currentNumChildren - 1), z);

          int idx = CalcLocationValue();
          x = idx;

          // Returns early when the window has not moved, so the frequent drag callbacks cost
          // little.
          if (x == m_lastIdx)
          {
              return;
          }
          m_lastIdx = x;

          // Cell c always holds pool item (c-1) mod n, so an item keeps its cell while it stays in
          // view: with n 10 and index 13, rem is 3, item 3 goes to cell 14, items run through 9,
          // and then items 0 to 2 wrap into cells 21 to 23.
          int rem = x % numChildren;

          Array.Clear(m_currentItems, 0, maxLength);

			m_currentItems[0] = m_firstChild;
			x++;
			for( i = rem ; i < numChildren ; ++i )
			{
                Transform t = m_children[i];
				
				z = t.localPosition.z;
				t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
				
				m_currentItems[x] = t;
				x++;
			}
			for( i = 0 ; i < rem ; ++i )
			{
                Transform t = m_children[i];
				
				z = t.localPosition.z;
				t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
				
				m_currentItems[x] = t;
				x++;
			}
			if( m_currentNumChildren > 1 )
            {
                m_currentItems[m_currentNumChildren - 1] = m_lastChild;
            }
		}
		else
		{
      for(int i = 0; i < myTransform.childCount; ++i)
      {
        Transform t = myTransform.GetChild(i);
        float z = t.localPosition.z;
				
        t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
        // When maxPerLine is zero or less, no wrapping happens and all children form one line.
        if(++x >= maxPerLine && maxPerLine > 0)
        {
          x = 0;
          ++y;
        }
      }
    }
		
    if (m_scrollView != null)
    {
      m_scrollView.UpdateScrollbars(true);
    }
  }

  private void DragFinished()
  {
      // Reposition runs first, so user callbacks see the updated layout.
      Reposition();
      if (onDragFinished != null) onDragFinished();
  }
  private void Dragging()
  {
      Reposition();
      if (onDragging != null) onDragging();
  }
}
