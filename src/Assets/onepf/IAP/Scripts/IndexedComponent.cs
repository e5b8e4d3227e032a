using UnityEngine;

/// <summary>
/// Holds only an index, and its Start and Update are empty.
/// </summary>
public class IndexedComponent : MonoBehaviour
{
    public int m_index;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
