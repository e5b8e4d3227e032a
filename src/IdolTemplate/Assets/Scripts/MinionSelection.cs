/*
 * An empty modal window type that adds no members to CModalWindow.
 */
using UnityEngine;

public class MinionSelection : CModalWindow
{
}
