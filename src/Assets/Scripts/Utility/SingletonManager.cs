using System.Collections.Generic;

/** A singleton that is not a component: it is told when the game shuts its singletons down. */
public interface IManagedSingleton
{
	void Shutdown();
}

public static class SingletonManager
{
	static List<IManagedSingleton> s_singletons = new List<IManagedSingleton>();

	public static void RegisterSingleton(IManagedSingleton singleton)
	{
		if (!s_singletons.Contains(singleton))
		{
			s_singletons.Add(singleton);
		}
	}

	/** Shuts down every registered singleton, the last registered first. */
	public static void ShutdownAll()
	{
		for (int i = s_singletons.Count - 1; i >= 0; --i)
		{
			s_singletons[i].Shutdown();
		}
		s_singletons.Clear();
	}
}
