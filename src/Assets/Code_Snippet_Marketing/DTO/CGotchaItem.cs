/// <summary>
/// Persistent record holding an item ID, a count, a loot ID and a display ID.
/// </summary>
public class CGotchaItem : PersistentDataObject 
{
	 public int ID;
	 public int m_num; // number of item
	public int m_heroLootID;
	public int m_displayID;
	
	 public CGotchaItem()
	 {
	 }
};
