/*
 * Runs a map event that controls a linked chain of MapDummy objects starting at m_headDummy.
 * InitDisplay gathers the chain into m_dummies and builds each one's display. Toggle starts the
 * event handler with m_dummyTimer and activates every dummy. Reset and Unload pass on to every
 * dummy in the list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RalveZo {
  public class MapDummyEvent : MapEvent {

    // Public variables
    public FixedPoint m_dummyTimer;
    public MapDummy m_headDummy;

    // Logic Classes
    private bool m_active = false;
    private BasicEventHandler m_handler;
    private List<MapDummy> m_dummies;

    // Display Classes
    private GameObject m_attachedObject;

    public override void InitDisplay(Transform parent, int index) {
      if (m_initialized) {
        return;
      }
      m_initialized = true;

      m_attachedObject = new GameObject();
      m_attachedObject.name = "DummyEventObject_" + index;

      m_handler = m_attachedObject.AddComponent<BasicEventHandler>();
      m_handler.m_event = this;

      m_dummies = new List<MapDummy>();
      // Follows m_nextDummy links and stops at the first repeated object, so a looped chain is
      // gathered once and does not loop forever.
      MapDummy current = m_headDummy;
      while (current != null) {
        if (m_dummies.Contains(current)) {
          current = null;
          break;
        }
        m_dummies.Add(current);
        current = current.m_nextDummy;
      }

      for (int i = 0; i < m_dummies.Count; ++i) {
        m_dummies[i].InitDisplay(parent, index, i);
      }
      

    }

    public override void Toggle() {
      if (m_active) {
        return;
      }

      m_active = true;
      m_handler.Activate(m_dummyTimer);

      // Activate all available dummies
      for (int i = 0; i < m_dummies.Count; ++i) {
        m_dummies[i].Activate();
      }

    }

    public override void Unload() {
      for (int i = 0; i < m_dummies.Count; ++i) {
        m_dummies[i].Unload();
      }
      m_dummies.Clear();
    }

    /// <summary>
    /// Each dummy gets the same coolDown flag. On a full reset the handler goes back onto the
    /// board's handler list if it is missing.
    /// </summary>
    public override void Reset(bool coolDown = false) {
      for (int i = 0; i < m_dummies.Count; ++i) {
        m_dummies[i].Reset(coolDown);
      }

      m_active = false;
      // Reset logic
      if (m_handler != null) {
        m_handler.Deactivate();
        if (!coolDown && !BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Contains(m_handler)) {
          BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Add(m_handler);
        }
      }
    }
  }
}
