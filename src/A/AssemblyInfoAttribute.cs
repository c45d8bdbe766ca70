/*
 * Attribute that takes one string argument; the constructor ignores it and does not store it.
 */
using System;

namespace A
{
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
