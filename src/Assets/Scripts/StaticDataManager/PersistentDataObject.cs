using UnityEngine;
using System;
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;

// An object of the player's database: remembers which members changed until they are saved to the server.
public class PersistentDataObject
{
	public virtual int m_id { get; set; }
	public PersistentDataObject m_restoreValues = null;
	protected Hashtable m_pendingSaves = new Hashtable();

	public static string GetMemberName<T>(Expression<Func<T>> member)
	{
		MemberExpression body = member.Body as MemberExpression;
		if (body == null && member.Body is UnaryExpression)
		{
			body = ((UnaryExpression)member.Body).Operand as MemberExpression;
		}
		return body.Member.Name;
	}

	public void AddPendingSave(string memberName, object value)
	{
		m_pendingSaves[memberName] = value;
	}

	// the changed members and the object's id; null when nothing changed
	public Hashtable SaveObject()
	{
		if (m_pendingSaves.Count == 0)
		{
			return null;
		}
		Hashtable ht = new Hashtable(m_pendingSaves);
		ht["m_id"] = m_id;
		return ht;
	}

	public void SaveComplete()
	{
		m_pendingSaves.Clear();
		m_restoreValues = null;
	}

	// puts back the values kept in m_restoreValues (a copy made before the first change)
	public virtual void RestoreOldState()
	{
		if (m_restoreValues != null && m_restoreValues.GetType() == GetType())
		{
			for (Type t = GetType(); t != typeof(PersistentDataObject); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					f.SetValue(this, f.GetValue(m_restoreValues));
				}
			}
		}
		m_pendingSaves.Clear();
		m_restoreValues = null;
	}
}
