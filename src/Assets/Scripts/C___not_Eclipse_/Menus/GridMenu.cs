/*
 * Lays out a pool of RadialItem entries as a grid popup that is anchored to a locator object,
 * sized with a background sprite and kept inside the reference screen area. Entries come either
 * from cloning one template object or from an inspector-filled array, and each Initialize overload
 * does its work only once per instance. OnOpen scales the menu to cancel its parent's scale, calls
 * Refresh to place the entries and background, then tweens the scale up from almost zero. Refresh
 * needs m_locator and returns early without it; Close clears it, so a locator must be assigned
 * again before the next layout.
 */
using UnityEngine;

public class GridMenu : SelectMenu
{
    /// <summary>
    /// Gap between neighbouring cells, x between columns and y between rows; the Scale setter folds
    /// it into the cell size, and Refresh also adds it between cells.
    /// </summary>
    public Vector2 m_padding;
    /// <summary>
    /// Cell size used by Refresh, set either by the Scale setter (collider size plus padding) or by
    /// InitializeItemBounds (widget bounds only, and only when they are non-zero).
    /// </summary>
    private float m_cellHeight;
    private float m_cellWidth;
    public GameObject m_layoutGrid;
    public GameObject m_go;
    public BoxCollider m_collider;
    public RadialItem[] m_radialItems;
    public Bounds m_bounds;
    [HideInInspector]
    public Transform m_parent;
    [HideInInspector]
    public GameObject m_locator;
    protected bool m_initialized = false;
    protected int m_numEntries;
    /// <summary>
    /// Number of enabled entries Refresh lays out; Initialize() sets it to the full array length,
    /// while Initialize(int) leaves it as it was.
    /// </summary>
    protected int m_currentDisplayNum;
    protected float m_scale = 1f;
    /// <summary>
    /// Upper bound on columns: Refresh derives the row count from it and then rebalances the column
    /// count over those rows.
    /// </summary>
    public int m_numColumns = 4;
    protected Vector2 m_screenBuffer = new Vector2(10, 30);
    /// <summary>
    /// Extra margin, in the x and y components that Refresh reads, added when testing and clamping
    /// against the screen edges.
    /// </summary>
    public Vector4 m_deadSpace;
    public Vector2 m_offset;
    public Vector2 m_backgroundPad;
    public UISprite m_gridBackground;
    TweenScale m_tweenScale;

    /// <summary>
    /// Distances from the grid's left and right sides to the screen edges, computed by Refresh for
    /// wide grids and adjusted by the sideways shift.
    /// </summary>
    protected float m_right;
    protected float m_left;
    /// <summary>
    /// -1 when a wide grid was pushed in from the left edge, 1 from the right edge, 0 otherwise;
    /// only the wide-grid branch of Refresh assigns it.
    /// </summary>
    protected int m_edge;

    /// <summary>
    /// Applies the scale to each of the first m_numEntries items and recomputes the cell size from
    /// entry 0's box collider, so at least one entry must exist; here the padding is part of the
    /// cell.
    /// </summary>
    public float Scale {
        set {
            for (int i = 0; i < m_numEntries; i++) {
                m_radialItems[i].Scale = value;
            }
            m_scale = value;
            
            Vector3 size = m_radialItems[0].m_boxCollider.size;
            m_cellHeight = size.y + m_padding.y;
            m_cellWidth = size.x + m_padding.x;
        }
    }

    /// <summary>
    /// Uses m_go as entry 0 and clones it num - 1 times under the same parent, naming them
    /// Entry0000, Entry0001 and so on; clones get a reset local scale and position and their own
    /// Initialize call. num must be at least 1 for entry 0 to be stored.
    /// </summary>
    public virtual void Initialize(int num) {
        if (!m_initialized) {
            m_numEntries = num;
            m_radialItems = new RadialItem[num];
            m_go.name = "Entry0000";
            m_radialItems[0] = m_go.GetComponent<RadialItem>();
            m_radialItems[0].m_parent = this;

            for (int i = 1; i < m_numEntries; i++) {
                GameObject obj = (GameObject)Instantiate(m_go);
                obj.name = "Entry" + i.ToString("0000");
                m_radialItems[i] = obj.GetComponent<RadialItem>();
                obj.transform.parent = m_go.gameObject.transform.parent;
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = Vector3.zero;
                m_radialItems[i].Initialize();
                m_radialItems[i].m_parent = this;
            }

            m_initialized = true;
        }
    }

    /// <summary>
    /// Adopts the entries already assigned in m_radialItems, initializes each of them and marks all
    /// of them as displayed.
    /// </summary>
    public virtual void Initialize() {
        if (!m_initialized) {
            m_numEntries = m_radialItems.Length;
            for (int i = 0; i < m_numEntries; i++) {
                m_radialItems[i].Initialize();
            }
            m_currentDisplayNum = m_numEntries;
            
            m_initialized = true;
        }
    }

    /// <summary>
    /// Measures entry 0's NGUI widget bounds relative to itself; a zero-size result keeps the
    /// previous cell size, and Refresh calls this again for as long as m_bounds stays zero.
    /// </summary>
    public void InitializeItemBounds() {
        m_bounds = NGUIMath.CalculateRelativeWidgetBounds(m_radialItems[0].transform, false);
        if (m_bounds.size != Vector3.zero) {
            Vector3 size = m_bounds.size;
            m_cellHeight = size.y;
            m_cellWidth = size.x;
        }
    }

    public virtual void Refresh()
    {
        if (m_locator == null) {
            return;
        }
        
        // Anchors the menu at the locator's local x and y while keeping its own depth.
        Vector3 calcLocPos = m_locator.transform.localPosition;
        calcLocPos.z = transform.localPosition.z;
        transform.localPosition = calcLocPos;

        if (m_bounds.size == Vector3.zero) {
            InitializeItemBounds();
        }

        Vector3 size = m_bounds.size;
        float centerY = m_bounds.center.y;
        // Rows come from the column limit, then columns are rebalanced over those rows: 5 entries
        // with 4 columns give 2 rows and 3 columns, so the rows hold 3 and 2 rather than 4 and 1.
        int numRows = (int)Mathf.Ceil((float)m_currentDisplayNum / (float)m_numColumns);
        int numCols = (int)Mathf.Ceil((float)m_currentDisplayNum / (float)numRows);
        // Grid extent without the background pad: 3 columns 100 wide with 10 padding give 320.
        float width = numCols * m_cellWidth + m_padding.x * (numCols - 1);
        float height = numRows * m_cellHeight + m_padding.y * (numRows - 1);

        // The background gets m_backgroundPad on each side of the grid.
        m_gridBackground.width = (int)(width + m_backgroundPad.x * 2f);
        m_gridBackground.height = (int)(height + m_backgroundPad.y * 2f);

        int i = 0;
        int dir = 1;
        float xAddition = 0;

        float halfScreenW = BridafenGlobalVariables.s_globalVariables.m_refWidth * 0.5f;
        float halfScreenH = BridafenGlobalVariables.s_globalVariables.m_refHeight * 0.5f;

        float localXpos = m_locator.transform.localPosition.x;
        float localYPos = m_locator.transform.localPosition.y * BridafenGameBoard.s_gameBoard.transform.localScale.y;

        // Grids wider than tall are shifted sideways inside the screen and flipped above or below
        // the locator; other shapes take the else branch, which moves the whole menu beside the
        // locator instead.
        if (numCols > numRows) {
            float fullWidth = m_cellWidth * numCols + m_padding.x * (numCols - 1) + m_backgroundPad.x;
            // Half the grid width in screen units, after applying the menu's own x scale, the dead
            // space and the game board's x scale.
            fullWidth = (fullWidth * base.transform.localScale.x + m_deadSpace.x) * BridafenGameBoard.s_gameBoard.transform.localScale.x * 0.5f;
            m_left = halfScreenW + (localXpos - fullWidth);
            m_right = halfScreenW - (localXpos + fullWidth);

            // Overflow past the left edge shifts the grid right by exactly the overflow; overflow
            // past the right edge shifts it left the same way.
            if ((localXpos - fullWidth - m_deadSpace.x) < -halfScreenW) {
                xAddition = -(localXpos - fullWidth - m_deadSpace.x + halfScreenW);
                m_edge = -1;
            }
            else if ((localXpos + fullWidth + m_deadSpace.x) > halfScreenW) {
                xAddition = halfScreenW - (localXpos + fullWidth + m_deadSpace.x);
                m_edge = 1;
            } else {
                m_edge = 0;

                // Without edge overflow, two fixed bands near each screen side are tested: when
                // both side margins fall inside the wider band and either falls inside the
                // narrower one, the grid moves toward the side with more room until the tighter
                // margin equals the narrower band plus dead space.
                float leftHalf = 182 + m_offset.x;
                float rightHalf = 260;

                float rightHitbox = leftHalf + rightHalf;

                if (m_left < rightHitbox && m_right < rightHitbox) {
                    if ((m_left < leftHalf || m_right < leftHalf)) {
                        if (m_left > m_right) {
                            xAddition = m_right - leftHalf - m_deadSpace.x;
                        } else {
                            xAddition = leftHalf - m_left + m_deadSpace.x;
                        }
                    }
                }
            }

            // Keep the margins in step with the shift so they describe the final position.
            m_left += xAddition;
            m_right -= xAddition;

            float fullHeight = m_cellHeight * numRows + m_padding.y * (numRows - 1) + m_backgroundPad.y + m_offset.y;
            fullHeight *= base.transform.localScale.y;
            // If the top of a grid placed above the locator would pass the top of the screen, dir
            // becomes -1 and the grid is placed below the locator instead.
            localYPos += fullHeight + m_deadSpace.y;

            if (localYPos > halfScreenH) {
                dir = -1;
            }

            // Activate entries by their m_shouldBeEnabled flag until m_currentDisplayNum enabled
            // ones have been found; every later entry up to m_numEntries is hidden.
            int j = 0;
            for(; i < m_radialItems.Length && j < m_currentDisplayNum; i++) {
                m_radialItems[i].gameObject.SetActive(m_radialItems[i].m_shouldBeEnabled);
                if (m_radialItems[i].m_shouldBeEnabled) {
                    j++;
                }
            }

            for(; i < m_numEntries; i++) {
                m_radialItems[i].gameObject.SetActive(false);
            }

            i = 0;
            Vector2 tLocalPos = new Vector2();
            // Starts at the centre of the leftmost cell: width 320 and cell 100 give -110, then 0
            // and 110. With dir 1 the whole grid sits above the origin; with dir -1, 2 rows of
            // height 50 and padding 10 (height 110) start at -85 + 60 = -25 and the second row
            // lands at -85, below the origin.
            tLocalPos.x = (m_cellWidth - width) * 0.5f + xAddition;
            tLocalPos.y = (height - m_cellHeight * 0.5f) * dir + ((dir == -1 && numRows > 1) ? ((m_cellHeight + m_padding.y) * (numRows - 1)) : 0);

            for (j = 0; j < numRows; j++) {
                int tmpActualNum = 0;
                for (int k = 0; k < numCols; k++, i++) {
                    // Disabled entries are skipped but still use up a column slot and an array
                    // index; they do not advance x.
                    if (!m_radialItems[i].m_shouldBeEnabled) {
                        continue;
                    }
                    tmpActualNum++;
                    m_radialItems[i].gameObject.transform.localPosition = tLocalPos;
                    m_radialItems[i].Refresh();

                    tLocalPos.x += m_cellWidth + m_padding.x;
                }

                // After a row, x resets; if the total displayed count minus this row's count is
                // below numCols, x starts half a cell step further right so a row one short is
                // centred: cell 100, padding 10 and width 320 start it at -55, giving -55 and 55.
                // A row with no enabled entries undoes the j increment so it is not counted.
                if (tmpActualNum > 0) {
                    if (m_currentDisplayNum - tmpActualNum < numCols) {
                        tLocalPos.x = m_cellWidth + m_padding.x * 0.5f - width * 0.5f;
                    } else {
                        tLocalPos.x = (m_cellWidth - width) * 0.5f + xAddition;
                    }
                    tLocalPos.y -= m_cellHeight + m_padding.y;
                } else {
                    j--;
                }
            }

            // The grid container sits at the vertical offset on the side chosen by dir; the
            // background follows the horizontal shift and is centred using the grid's height plus
            // the bounds' centre.
            tLocalPos.x = 0;
            tLocalPos.y = dir * m_offset.y;
            m_layoutGrid.transform.localPosition = tLocalPos;
            tLocalPos.x += xAddition;
            tLocalPos.y += dir * ((height * 0.5f) + centerY * dir);
            
            m_gridBackground.transform.localPosition = tLocalPos;            
        } else {
            // Tall or square grid: entries are activated and laid out from the origin rightward
            // and downward, xAddition stays 0, and afterwards the whole menu is moved instead.
            int j = 0;
            for (; i < m_radialItems.Length && j < m_currentDisplayNum; i++) {
                m_radialItems[i].gameObject.SetActive(m_radialItems[i].m_shouldBeEnabled);
                if (m_radialItems[i].m_shouldBeEnabled) {
                    j++;
                }
            }

            for (; i < m_numEntries; i++) {
                m_radialItems[i].gameObject.SetActive(false);
            }

            i = 0;
            Vector2 tLocalPos = new Vector2();
            tLocalPos.x = 0;
            tLocalPos.y = 0;

            for (j = 0; j < numRows; j++) {
                int tmpActualNum = 0;
                for (int k = 0; k < numCols; k++, i++) {
                    if (!m_radialItems[i].m_shouldBeEnabled) {
                        continue; ;
                    }

                    tmpActualNum++;
                    m_radialItems[i].gameObject.transform.localPosition = tLocalPos;
                    m_radialItems[i].Refresh();

                    tLocalPos.x += m_cellWidth + m_padding.x;
                }

                if (tmpActualNum > 0) {
                    if (m_currentDisplayNum - tmpActualNum < numCols) {
                        tLocalPos.x = m_cellWidth + m_padding.x * 0.5f - width * 0.5f;
                    } else {
                        tLocalPos.x = (m_cellWidth - width) * 0.5f + xAddition;
                    }
                    tLocalPos.y -= m_cellHeight + m_padding.y;
                } else {
                    j--;
                }
            }

            tLocalPos = Vector2.zero;
            tLocalPos.x = localXpos;

            // Horizontal step equal to the scaled background width plus dead space, in board
            // units; the menu goes left of the locator by that step when the right edge would be
            // passed, and to the right otherwise.
            float fullWidth = (m_gridBackground.width * base.transform.localScale.x + m_deadSpace.x) * BridafenGameBoard.s_gameBoard.transform.localScale.x;
            float halfW = BridafenGlobalVariables.s_globalVariables.m_refWidth * 0.5f / BridafenGameBoard.s_gameBoard.transform.localScale.x;

            if (localXpos + fullWidth + m_gridBackground.width * 0.5f + m_screenBuffer.x > halfW) {
                tLocalPos.x -= fullWidth;
            } else if (localXpos - fullWidth - m_gridBackground.width * 0.5f - m_screenBuffer.x < -halfW) {
                tLocalPos.x += fullWidth;
            } else {
                tLocalPos.x += fullWidth;
            }

            // The menu's top is placed half a background height above the locator, then clamped so
            // it stays within the reference height with m_screenBuffer.y to spare at the top or
            // bottom; halfW is reused here as half the reference height.
            tLocalPos.y = m_gridBackground.height * 0.5f + m_locator.transform.localPosition.y;

            halfW = BridafenGlobalVariables.s_globalVariables.m_refHeight * 0.5f;

            if (tLocalPos.y + m_backgroundPad.y + m_screenBuffer.y > halfW) {
                float diff = (tLocalPos.y + m_backgroundPad.y + m_screenBuffer.y) - halfW;
                tLocalPos.y -= diff;
            } else if (tLocalPos.y - m_gridBackground.height - m_screenBuffer.y < -halfW) {
                float diff = tLocalPos.y - m_gridBackground.height - m_screenBuffer.y + halfW;
                tLocalPos.y += Mathf.Abs(diff);
            }
            m_layoutGrid.transform.localPosition = Vector3.zero;
            calcLocPos.x = tLocalPos.x;
            calcLocPos.y = tLocalPos.y;
            calcLocPos.z = base.transform.localPosition.z;
            transform.localPosition = calcLocPos;
        }
    }

    /// <summary>
    /// Looks up the TweenScale component on this object after the base class has opened.
    /// </summary>
    public override void Open() {
        base.Open();
        m_tweenScale = gameObject.GetComponent<TweenScale>();
    }

    /// <summary>
    /// Dropping the locator makes Refresh return early until a new one is assigned.
    /// </summary>
    public override void Close() {
        base.Close();
        m_locator = null;
    }

    /// <summary>
    /// Clears the state of every entry except the selected one, whose state is left as it is.
    /// </summary>
    public override void Select(RadialItem ri) {
        for (int i = 0; i < m_numEntries; i++) {
            if (m_radialItems[i] != ri) {
                m_radialItems[i].ClearState();
            }
        }
    }

    void LateUpdate() {
    }

    /// <summary>
    /// Empty hook that OnOpen's scale tween calls by name on this object when it ends; subclasses
    /// can override it.
    /// </summary>
    public virtual void TweenFinished() {
        
    }

    public override void OnOpen() {
        // The inverse of the parent's scale cancels it, so Refresh, which reads this object's
        // scale, lays the grid out at full on-screen size. The menu is then shrunk to 0.001 and
        // tweened back to that inverse over 0.25 seconds. Every m_parent scale component must be
        // non-zero.
        Vector3 offset = new Vector3((1f / m_parent.localScale.x), (1f / m_parent.localScale.y), (1f / m_parent.localScale.z));
        base.transform.localScale = offset;
        Refresh();

        base.transform.localScale = Vector3.one * 0.001f;
        TweenScale tScale = TweenScale.Begin(gameObject, 0.25f, offset);
        tScale.from = Vector3.one * 0.001f;
        tScale.callWhenFinished = "TweenFinished";
        tScale.eventReceiver = gameObject;
        
    }
}
