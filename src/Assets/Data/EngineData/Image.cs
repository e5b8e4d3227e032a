/*
 * Registerable data object holding an image asset. GetAsTexture returns the asset cast to Texture,
 * or null when it is not one.
 */
using UnityEngine;
using DataEditor;

namespace EngineData {
    public class ImageData : EditableDataObject {
        public EditableDataObjectAsset m_imageAsset;

        public bool m_premultiplyAlpha;

        public override bool Registerable {
            get { return true; }
        }

        public Texture GetAsTexture() {
            return m_imageAsset.m_asset as Texture;
        }
    }
}
