/*
 * RadialItem is the base component for entries placed by a radial menu; subclasses override its
 * virtual click, state, clear and refresh hooks. Awake and Initialize both fetch the BoxCollider,
 * and RadialMenu calls Initialize on the copies it clones. Setting Scale ignores the value and
 * refits the collider to the widget bounds currently under this transform.
 */
using UnityEngine;

public class RadialItem : MonoBehaviour {
	

    public SelectMenu m_parent;

    public BoxCollider m_boxCollider;
	
	
	protected Vector2 m_size;

    public bool m_shouldBeEnabled = true;


    public virtual float Scale
    {
        set
        {
			// The assigned value is unused; the bounds come from this transform's widgets and
			// their children, so the collider matches whatever scale is already applied.
			Bounds  coll = NGUIMath.CalculateRelativeWidgetBounds(transform, true);
			
			m_boxCollider.center =  coll.center;
			m_boxCollider.size = coll.size;
        }
    }
    public virtual Bounds Bounds()
    {
        // The base class reports empty bounds at the origin.
        return new Bounds(Vector3.zero, Vector3.zero);
    }

    public virtual void Awake()
    {
        m_boxCollider = gameObject.GetComponent<BoxCollider>();
    }

    public virtual void Start()
    {

    }

    void Update()
    {

    }
	
	public void Initialize()
	{
		m_boxCollider = gameObject.GetComponent<BoxCollider>();;
	}

    public virtual void OnClick()
    {

    }
    public virtual void ClearState() {

    }

    public virtual void Clear()
    {

    }

    public virtual void Refresh()
    { }
    public virtual void SetDirty()
    { }
}
