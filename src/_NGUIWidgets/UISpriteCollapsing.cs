/*
 * A UISprite that shrinks itself vertically over time, cropping the texture rather than squashing
 * it. Collapse starts the animation. A positive speed grows m_collapseAmount from 0 to the sprite
 * height plus bottom padding minus 1, a negative speed starts there and shrinks it to 0, and
 * m_callback runs once at either end. While the state is not kNormal, OnFill replaces the regular
 * geometry with a single quad built by CollapseFill, until ClearCollapse returns to normal
 * drawing.
 */
using UnityEngine;

public class CUICollapseSprite : UISprite {

    public delegate void CollapseCallbackDelegate( );

    enum CollapseState
    {
        kNormal,
        kCollapsing,
        kCollapsed,
    }

    CollapseState m_collapseState;
    float m_collapseAmount;
    float m_collapseSpeed;
    float m_collapseOffset;

    CollapseCallbackDelegate m_callback;

    public void Collapse( float speed, float collapseOffset, CollapseCallbackDelegate cb )
    {
        m_collapseSpeed = speed;
        m_collapseState = CollapseState.kCollapsing;
        m_collapseAmount = 0f;
        m_collapseOffset = collapseOffset;
        m_callback = cb;

        if( m_collapseSpeed < 0f )
        {
            // The starting amount needs the atlas sprite, so it is looked up here if not yet
            // cached; without it the amount stays 0.
            if( mSprite == null && atlas != null ) mSprite = atlas.GetSprite( spriteName );
            if( mSprite != null ) m_collapseAmount = mSprite.height + mSprite.paddingBottom - 1f;
        }
    }

    public void ClearCollapse()
    {
        if( m_collapseState != CollapseState.kNormal )
        {
            m_collapseState = CollapseState.kNormal;
            // mChanged makes NGUI rebuild the geometry.
            mChanged = true;
        }
    }


    protected override void OnUpdate()
    {
        // Nothing advances until mSprite is set; kCollapsed keeps drawing the final collapsed
        // shape until ClearCollapse.
        if( m_collapseState == CollapseState.kCollapsing && mSprite != null )
        {
            float max = mSprite.height + mSprite.paddingBottom;
            m_collapseAmount += m_collapseSpeed * Time.deltaTime;

            // Example: height 40 and padding 0 give an end amount of 39; speed 60 at 0.5 s frames
            // reaches 30, then 60 on the next frame, which is clamped to 39.
            if( m_collapseSpeed > 0f && m_collapseAmount >= max - 1f )
            {
                m_collapseAmount = max - 1f;
                m_collapseState = CollapseState.kCollapsed;

                if( m_callback != null )
                {
                    m_callback();
                }
            }

            if( m_collapseSpeed < 0f && m_collapseAmount <= 0 )
            {
                m_collapseAmount = 0f;
                m_collapseState = CollapseState.kCollapsed;

                if( m_callback != null )
                {
                    m_callback();
                }
            }
            mChanged = true;
        }


        base.OnUpdate();
    }

    public override void OnFill (BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
        if( m_collapseState == CollapseState.kNormal )
        {
            base.OnFill(verts, uvs, cols);
        }       
        else
        {
            Texture tex = mainTexture;

            if (tex != null)
            {
                if (mSprite == null) mSprite = atlas.GetSprite(spriteName);
                if (mSprite == null) return;

                mOuterUV.Set(mSprite.x, mSprite.y, mSprite.width, mSprite.height);
                mInnerUV.Set(mSprite.x + mSprite.borderLeft, mSprite.y + mSprite.borderTop,
                    mSprite.width - mSprite.borderLeft - mSprite.borderRight,
                    mSprite.height - mSprite.borderBottom - mSprite.borderTop);

                mOuterUV = NGUIMath.ConvertToTexCoords(mOuterUV, tex.width, tex.height);
                mInnerUV = NGUIMath.ConvertToTexCoords(mInnerUV, tex.width, tex.height);
        
                Vector4 v = drawingDimensions;

                float uvHeight = mOuterUV.height;
                float height = v.w - v.y;

                // The bottom edge rises first, up to m_collapseOffset, then the top edge comes
                // down by the rest: offset 10 and amount 30 raise the bottom by 10 and lower the
                // top by 20.
                if( m_collapseAmount < m_collapseOffset )
                {
                    v.y += m_collapseAmount;
                }
                else 
                {
                    v.y += m_collapseOffset;
                    v.w -= (m_collapseAmount - m_collapseOffset);
                }

                // The bottom of the UV range rises in proportion to the amount, measured against
                // the height before the edges moved, so the texture is cut off rather than scaled.
                mOuterUV.yMin += m_collapseAmount * ( uvHeight/ height );

                CollapseFill( verts, uvs, cols, v );
            }
        }
    }

    protected void CollapseFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, Vector4 v) 
    {
        // Vertices go bottom-left, top-left, top-right, bottom-right, with UVs in the same corner
        // order and one colour carrying the final alpha, premultiplied when the atlas uses
        // premultiplied alpha.
        Vector2 uv0 = new Vector2(mOuterUV.xMin, mOuterUV.yMin);
        Vector2 uv1 = new Vector2(mOuterUV.xMax, mOuterUV.yMax);

        verts.Add( new Vector3( v.x, v.y) );
        verts.Add( new Vector3( v.x, v.w) );
        verts.Add( new Vector3( v.z, v.w) );                
        verts.Add( new Vector3( v.z, v.y) );
                
        uvs.Add(uv0);
        uvs.Add( new Vector2(uv0.x, uv1.y) );
        uvs.Add(uv1);
        uvs.Add( new Vector2(uv1.x, uv0.y) );

        Color c = color;
        c.a = finalAlpha;
        Color32 col = atlas.premultipliedAlpha ? NGUITools.ApplyPMA(c) : c;

        cols.Add(col);
        cols.Add(col);
        cols.Add(col);
        cols.Add(col);
    }

}
