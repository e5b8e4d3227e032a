/*
 * Registerable data object that only holds a reference to one prefab asset.
 */
using UnityEngine;
using DataEditor;

namespace EngineData {
    public class PrefabData : EditableDataObject {
        public EditableDataObjectAsset m_prefabAsset;
        public override bool Registerable {
            get { return true; }
        }
    }
}
