using System;
using UnityEngine;

/// <summary>
/// Class that permits a panel's widgets to be sorted and input externally.
/// </summary>
public class UIAnimatedPanel : UIPanel
{
    /// <summary>
    /// One draw call per sorted row. Draw calls are reused across SetWidgets calls and never
    /// destroyed here.
    /// </summary>
    private BetterList<UIDrawCall> m_animatedDCs = new BetterList<UIDrawCall>();

    public override void Awake()
    {
        // Registers with the sorter before base setup runs.
        if (IMSpriteSorter.Singleton() != null)
        {
            IMSpriteSorter.Singleton().SetPanel(this);
        }

        base.Awake();
    }
    public void OnDestroy()
    {
    }
    /// <summary>
    /// Rebuilds geometry from the sorter's rows. Each row becomes one draw call using its first
    /// sprite's material, so a row must not be empty.
    /// </summary>
    public void SetWidgets(BetterList<IMSpriteSorter.IndexedList> iList)
    {
        widgets.Clear();
        drawCalls.Clear();

        mVerts.Clear();
        mUvs.Clear();
        mCols.Clear();

        Material lastMat = null;
        Texture lastTex = null;
        Shader lastShader = null;
        UIDrawCall dc = null;
        UIWidget tmpWidget = null;

        int frame = Time.frameCount;

        IMSpriteSorter.IndexedList rList;
        int i = 0;

        for (; i < iList.Count; i++)
        {
            rList = iList[i];
            //	rows should all have the same material, so we can fetch at definition time.

            tmpWidget = rList.m_list[0].Sprite;

            lastMat = tmpWidget.material;
            lastTex = tmpWidget.mainTexture;
            lastShader = tmpWidget.shader;

            //	check to see if we have an object to represent[i]
            if (i >= m_animatedDCs.Count)
            {
                //	create a game object and add a UI draw call to it
                CreateDrawCall();
            }

            //	now our draw call should exist.  add it to the array of calls, if it's got at least one element
            dc = m_animatedDCs[i];
            SetupDrawCall(dc, this, lastMat, lastTex, lastShader);

            //	go thru each widget and add it to the batcher.
            for (int j = 0; j < rList.m_list.Count; j++)
            {
                tmpWidget = rList.m_list[j].Sprite;
                tmpWidget.panel = this;
                tmpWidget.UpdateTransform(frame);
                tmpWidget.UpdateGeometry(frame);
                // Appends into the shared static buffers, which SubmitDrawCall2 consumes and
                // clears.
                tmpWidget.WriteToBuffers(mVerts, mUvs, mCols, null, null);
            }

            //	and send off the list of UV's and vertices and such to the dc
            SubmitDrawCall2(dc);
        }

        //	any draw calls left over must be hidden.
        for (; i < m_animatedDCs.Count; i++)
        {
            m_animatedDCs[i].gameObject.SetActive(false);
        }
    }

    private void CreateDrawCall()
    {
        string panelName = "drawCall";
        GameObject go = new GameObject(panelName);

        //	add it.
        UIDrawCall newDC = go.AddComponent<UIDrawCall>();
        newDC.DoubleBuffered = true;

        m_animatedDCs.Add( newDC );
    }
    /// <summary>
    /// Static, so shared by every instance; they must be empty between rows.
    /// </summary>
    protected static BetterList<Vector3> mVerts = new BetterList<Vector3>();
    protected static BetterList<Vector2> mUvs = new BetterList<Vector2>();
    protected static BetterList<Color32> mCols = new BetterList<Color32>();

    private void SetupDrawCall(UIDrawCall dc, UIPanel pan, Material mat, Texture tex, Shader shader)
    {
        dc.gameObject.layer = pan.cachedGameObject.layer;
        dc.baseMaterial = mat;
        dc.mainTexture = tex;
        dc.shader = shader;
        dc.renderQueue = pan.startingRenderQueue;
        dc.manager = pan;
        dc.gameObject.SetActive(true);
    }
    /// <summary>
    /// A row with no vertices still has its geometry set but is kept out of drawCalls.
    /// </summary>
    private void SubmitDrawCall2(UIDrawCall dc)
    {
        if (mVerts.Count > 0)
        {
            drawCalls.Add(dc);
        }
        dc.Set(mVerts, null, null, mUvs, mCols);
        mVerts.Clear();
        mUvs.Clear();
        mCols.Clear();
    }

    /// <summary>
    /// Only transform and layers are refreshed here; geometry changes only through SetWidgets.
    /// </summary>
    protected override void UpdateSelf()
    {
        mUpdateTime = RealTime.time;

        UpdateTransformMatrix();
        UpdateLayers();
    }
    private void OnApplicationQuit()
    {
        m_animatedDCs.Clear();
    }
    /// <summary>
    /// Draw calls are hidden rather than destroyed, so a later SetWidgets reactivates them.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        for (int i = 0; i < m_animatedDCs.Count; i++)
        {
            m_animatedDCs[i].gameObject.SetActive(false);
        }
    }
}
