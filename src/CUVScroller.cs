/*
 * Scrolls named texture offsets on one object's material. Start seeds each entry's offset from the
 * material, so offsets already set there are kept. Each frame Update advances every entry by its
 * speed times frame time, wraps each axis into one repeat and writes it back.
 */
using UnityEngine;
using System.Collections.Generic;

public class CUVScroller : MonoBehaviour {

    [System.Serializable]
    public class TextureScroll {
        public Vector2 m_scrollSpeed = Vector2.zero;
        public string m_textureName = string.Empty;

        [HideInInspector]
        public Vector2 m_offset = Vector2.zero;
    }

    public List<TextureScroll> m_textureScrolls;
    public GameObject m_goToAnimate;

    void Start() {
        foreach (TextureScroll i_texture in m_textureScrolls) {
            i_texture.m_offset = m_goToAnimate.renderer.material.GetTextureOffset(i_texture.m_textureName);
        }
    }

    void Update() {
        foreach (TextureScroll i_texture in m_textureScrolls) {
            AnimUV(Time.deltaTime, i_texture);
        }
    }

    private void AnimUV(float deltaTime, TextureScroll scroll) {
        // Speed (0.5, 0) over 0.1 s adds 0.05 to x; with a negative speed the % keeps the sign, so
        // -1.2 wraps to -0.2.
        scroll.m_offset += scroll.m_scrollSpeed * deltaTime;

        // Keep the offset within a single texture repeat
        scroll.m_offset.x %= 1.0f;
        scroll.m_offset.y %= 1.0f;

        // set the new texture offset
        m_goToAnimate.renderer.material.SetTextureOffset(scroll.m_textureName, scroll.m_offset);
    }
}
