// Stand-in of UnityScript's runtime (UnityScript.Lang), which Unity ships with its engine:
// only the members that the game calls.
using System;
using System.Collections.Generic;

namespace UnityScript.Lang
{
	public class Array
	{
		readonly List<object> items;

		public Array (params object[] items) { this.items = new List<object>(items); }

		public object this[int index] => items[index];

		// A typed copy, such as int[] for typeof(int).
		public System.Array ToBuiltin (Type type)
		{
			System.Array builtin = System.Array.CreateInstance(type, items.Count);
			for (int index = 0; index < items.Count; index++) {
				builtin.SetValue(Convert.ChangeType(items[index], type), index);
			}
			return builtin;
		}
	}

	public static class UnityBuiltins
	{
		public static int parseInt (float value) => (int)value;
		public static int parseInt (string value) => int.Parse(value);
	}
}
