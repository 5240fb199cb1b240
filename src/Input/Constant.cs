/*
 * Fixed table of named numeric constants, e and pi, with a case-insensitive lookup by name.
 */
using System;

namespace alvinor.Input
{
	class Constant
	{
		public static Constant[] Constants =
		{
			new Constant("e", Math.E),
			new Constant("pi", Math.PI)
		};

		public readonly string Name;
		public readonly double Value;

		public Constant(string name, double value)
		{
			Name = name;
			Value = value;
		}

		/// <summary>
		/// Linear scan ignoring case, so "PI" finds pi; an unknown name returns null.
		/// </summary>
		public static Constant GetConstant(string shortName)
		{
			foreach (Constant c in Constants)
			{
				if (String.Equals(c.Name, shortName, StringComparison.OrdinalIgnoreCase))
				{
					return c;
				}
			}

			return null;
		}
	}
}
