using UnityEngine;

namespace BelmeZa
{
	//!< One shared component of type T, created on its own GameObject at first use unless set
	public static class SmartSingleton<T> where T : Component
	{
		public static T _instance;	//!< set directly by code that creates the instance itself

		public static T instance
		{
			get
			{
				// a destroyed instance compares equal to null and is replaced
				if (_instance == null)
					_instance = new GameObject (typeof (T).Name).AddComponent<T> ();
				return _instance;
			}
		}
	}
}
