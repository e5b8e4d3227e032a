using UnityEngine;

// One row of a static data table: ID is the row's name, key its number.
public class DatabaseObject
{
	public string ID;
	public int key;
}
