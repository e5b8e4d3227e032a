using RalveZo;

// Table collection for collection bundles
public class CollectionDef : DatabaseObject
{
    // used in Collection window. this references a texture that will be loaded on initial creation of the query
    public string m_title;
    public string m_iconName;
    /// <summary>
    /// False keeps the category hidden in CollectionWindow even when it has items.
    /// </summary>
    public bool m_visible;
}
