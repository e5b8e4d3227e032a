// A modal window of items to pick from (radial, grid or strip menus): a tap on an item selects it, another confirms
// it; a tap beside it closes it (m_closeOnBGClicked).
public class SelectMenu : CModalWindow
{
	// An item was picked; the menus show what it would do.
	public virtual void Select(RadialItem ri)
	{
	}

	// The pick is made: the item goes back to its plain look, the menus act on it.
	public virtual void ConfirmSelection(RadialItem ri)
	{
		if (ri != null)
		{
			ri.ClearState();
		}
	}
}
