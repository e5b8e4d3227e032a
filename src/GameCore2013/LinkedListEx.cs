/// <summary>
/// A minimal doubly linked list with public First, Last and Count fields that accepts nodes made by
/// the caller, so links can be read and changed directly. The Add methods link a node at either end
/// and increment Count. A node's AddAfter and AddBefore set only the two links between that pair;
/// they change no other neighbours, and no list's ends or Count.
/// </summary>
public class LinkedListEx<T>
{
    public LinkedListNodeEx<T> First;
    public LinkedListNodeEx<T> Last;
    public int Count;

    public LinkedListEx()
    {
        First = null;
        Last = null;
        Count = 0;
    }

    public void AddFirst( LinkedListNodeEx<T> node )
    {
        node.Next = First;
        // An empty list has a null First, so the new node also becomes Last.
        if( First != null )
        {
            First.Previous = node;
        }
        else
        {
            Last = node;
        }
        First = node;
        Count++;
    }

    public void AddFirst( T item )
    {
        AddFirst( new LinkedListNodeEx<T>( item ) );
    }

    public void AddLast( LinkedListNodeEx<T> node )
    {
        node.Previous = Last;
        if( Last != null )
        {
            Last.Next = node;
        }
        else
        {
            First = node;
        }
        Last = node;
        Count++;
    }

    public void AddLast( T item )
    {
        AddLast( new LinkedListNodeEx<T>( item ) );
    }
}

public class LinkedListNodeEx<T>
{
    public LinkedListNodeEx( T item )
    {
        Value = item;
    }

    public T Value { get; private set; }
    public LinkedListNodeEx<T> Next { get; set; }
    public LinkedListNodeEx<T> Previous { get; set; }

    public void AddAfter( LinkedListNodeEx<T> node )
    {
        Next = node;
        node.Previous = this;
    }

    public void AddBefore( LinkedListNodeEx<T> node )
    {
        Previous = node;
        node.Next = this;
    }
}
