using UnityEngine;
using System.Collections.Generic;
using RalveZo;

/// <summary>
/// Values are used as indices into m_tabs and m_buttonBGs, so both arrays must follow this order.
/// </summary>
public enum eCollectionTab
{
    kHero = 0,
    kCreep,
    kMinion
};

public abstract class CollectionWindowTab : MonoBehaviour {
    public UIGridExtended m_ownedGrid;		// the owned hero grid.. populated with both owned and unowned heroes (depending on filter state)
    public UIGrid m_unownedGrid;		// the unowned hero grid.. only used to get the last heroes position to set the bounds of owned hero grid
    public UIScrollView m_scrollView;
    public Texture2D m_loadingImage;	// image to show in grid positions when the texture has not been loaded yet
    [HideInInspector]
    public int m_selectedCategory;		// the current bundle (query) thats loaded
    [HideInInspector]
    public int[] m_collectionCounts;	// hold the the number of items in each bundle
    [HideInInspector]
    public int[] m_ownedCounts;			// hold the the number of items owned in each bundle
    protected bool m_initialized = false;
    protected List<int> m_collectedIds = new List<int>();   	// heroes collected
    public abstract void GetCollection();

    protected abstract void RefreshItems();

    public virtual int NumItems
    {
        get
        {
            return 5; // one group plus 4 evolutions
        }
    }

    public virtual int MaxVisible
    {
        get
        {
            return 4; // 4 visible at a time
        }
    }

    public void Awake()
    {
        // Bound to both events so visible items are refreshed during a drag as well as after it
        // ends.
        m_ownedGrid.onDragFinished += RefreshItems;
        m_ownedGrid.onDragging += RefreshItems;
    }

    public void LateStart()
    {
        m_ownedGrid.Reposition();
    }

    // setup the modifier
    public virtual void Initialize()
    {
        if (m_initialized)
        {
            return;
        }
      
        m_initialized = true;
    }

    // setup the data
    public virtual void SetupCollectionData()
    {
        SetupCollection();
    }

    #region Collection Setup
    // setup the collection
    public virtual void SetupCollection()
    {
        m_ownedGrid.Reposition();
      
        RefreshItems();

        // get the unowned grid as well to get the position of the last item.
        // move the grid, so the first unowned group is just under the last owned group
        m_unownedGrid.Reposition();

        // The owned grid must have at least one child, or lastTransform is null.
        Transform lastTransform = m_ownedGrid.LastChild;
        Vector3 pos = m_unownedGrid.transform.localPosition;
        // Puts the unowned grid one cell below the last owned item; e.g. last item at y -400 with
        // cellHeight 150 gives -550.
        pos.y = lastTransform.localPosition.y - m_ownedGrid.cellHeight;
        m_unownedGrid.transform.localPosition = pos;
      

        // scroll to the top of the view
        m_scrollView.ResetPosition();
        
    }
    #endregion
}
