// Stands in for UnityEngine.MonoBehaviour: messages by method name through reflection, coroutines, print.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		const BindingFlags k_methods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), (MethodInfo method, Type parameter)[]> s_methods = new Dictionary<(Type, string), (MethodInfo, Type)[]>();

		// The methods of that name with 0 or 1 parameter (its type, or null), the most derived first (private ones of base classes too).
		static (MethodInfo method, Type parameter)[] Methods(Type type, string name)
		{
			if (!s_methods.TryGetValue((type, name), out var found))
			{
				var list = new List<(MethodInfo, Type)>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(k_methods))
					{
						ParameterInfo[] ps = m.GetParameters();
						if (m.Name == name && ps.Length <= 1 && !m.IsGenericMethodDefinition && !list.Exists(o => o.Item1.GetBaseDefinition() == m.GetBaseDefinition()))
						{
							list.Add((m, ps.Length == 1 ? ps[0].ParameterType : null));
						}
					}
				}
				s_methods[(type, name)] = found = list.ToArray();
			}
			return found;
		}

		// Calls the method (with the value when it takes one); a coroutine method is started as one. Exceptions are logged, as Unity does.
		internal bool Send(string name, object value, bool hasValue)
		{
			var methods = Methods(GetType(), name);
			if (methods.Length == 0)
			{
				return false;
			}
			int chosen = -1;
			for (int i = 0; i < methods.Length; i++)
			{
				Type p = methods[i].parameter;
				bool usable = p == null || value == null || p.IsInstanceOfType(value);
				bool best = p == null ? !hasValue || value == null : value == null ? hasValue : p.IsInstanceOfType(value);
				if (best || (usable && chosen < 0))
				{
					chosen = i;
					if (best)
					{
						break;
					}
				}
			}
			if (chosen < 0)
			{
				Debug.LogError("Failed to call function " + name + " of class " + GetType().Name + ": the parameter does not fit", this);
				return true;
			}
			Type parameter = methods[chosen].parameter;
			object[] args = parameter == null ? null : new[] { value ?? (parameter.IsValueType ? Activator.CreateInstance(parameter) : null) };
			try
			{
				if (methods[chosen].method.Invoke(this, args) is IEnumerator routine)
				{
					StartCoroutine(routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, this);
			}
			return true;
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Begin(routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			foreach (var (m, parameter) in Methods(GetType(), methodName))
			{
				if (typeof(IEnumerator).IsAssignableFrom(m.ReturnType) && (parameter != null) == (value != null))
				{
					object result;
					try
					{
						result = m.Invoke(this, value == null ? null : new[] { value });
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException ?? e, this);
						return null;
					}
					return Begin((IEnumerator)result, methodName);
				}
			}
			Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", this);
			return null;
		}

		Coroutine Begin(IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				Debug.LogError("Coroutine couldn't be started: the routine is null", this);
				return null;
			}
			if (m_destroyed || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!", this);
				return null;
			}
			return Coroutines.Start(this, routine, methodName);
		}

		// Only the ones started by that method name.
		public void StopCoroutine(string methodName)
		{
			Coroutines.Stop(this, c => c.m_method == methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Coroutines.Stop(this, c => c.m_routine == routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			Coroutines.Stop(this, c => c == routine);
		}

		/// <summary>
		/// Unity's StopAllCoroutines, Invoke, InvokeRepeating, CancelInvoke and IsInvoking are not
		/// part of this stub.
		/// </summary>
		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
