using UnityEngine;
using System;
using System.Collections.Generic;

namespace DataEditor
{
	// A node of a data project: named, with children, filled by EditableDataObjectFactory from the project's file.
	public class EditableDataObject
	{
		public string m_nodeName;
		public EditableDataObject m_parent;
		public List<EditableDataObject> m_children = new List<EditableDataObject>();
		protected bool m_initialized = false;

		public virtual bool Registerable
		{
			get { return false; }
		}

		public virtual void PostLoad(Transform parent)
		{
			for (int i = 0; i < m_children.Count; ++i)
			{
				m_children[i].PostLoad(parent);
			}
		}

		public virtual void PostLoadLate()
		{
			for (int i = 0; i < m_children.Count; ++i)
			{
				m_children[i].PostLoadLate();
			}
		}

		public virtual void Unload()
		{
			for (int i = 0; i < m_children.Count; ++i)
			{
				m_children[i].Unload();
			}
		}

		public EditableDataObject GetChild(Type type)
		{
			for (int i = 0; i < m_children.Count; ++i)
			{
				if (type.IsInstanceOfType(m_children[i]))
					return m_children[i];
			}
			return null;
		}

		public List<T> GetChildrenOfType<T>() where T : class
		{
			List<T> list = new List<T>();
			for (int i = 0; i < m_children.Count; ++i)
			{
				T t = m_children[i] as T;
				if (t != null)
					list.Add(t);
			}
			return list;
		}

		public List<T> GetDescendentsOfType<T>() where T : class
		{
			List<T> list = new List<T>();
			for (int i = 0; i < m_children.Count; ++i)
			{
				T t = m_children[i] as T;
				if (t != null)
					list.Add(t);
				list.AddRange(m_children[i].GetDescendentsOfType<T>());
			}
			return list;
		}

		public EditableDataObject GetAncestor(Type type)
		{
			for (EditableDataObject p = m_parent; p != null; p = p.m_parent)
			{
				if (type.IsInstanceOfType(p))
					return p;
			}
			return null;
		}

		public EditableDataObject FindDescendent(string name)
		{
			for (int i = 0; i < m_children.Count; ++i)
			{
				if (m_children[i].m_nodeName == name)
					return m_children[i];
				EditableDataObject found = m_children[i].FindDescendent(name);
				if (found != null)
					return found;
			}
			return null;
		}
	}

	// An engine asset a data node points at (image, prefab), loaded by its path in the data folder.
	public class EditableDataObjectAsset
	{
		public string m_assetPath;
		public UnityEngine.Object m_asset;
	}

	// The root of a loaded data project.
	public class ProjectObject : EditableDataObject
	{
		public delegate void ProjectLoadedCallback(ProjectObject po, object param);

		public CLoadedAsset m_loadedAsset;
		public int m_refCnt = 0;
	}

	// A reference that a loader fills in later.
	public class Ptr<T> where T : class
	{
		public T m_ptr;
	}
}
