// Stands in for the outside Cyvatra.Libraries.CSharp library (no registry serves it): called members only.
using System;

namespace Cyvatra.Libraries.CSharp.Extensions
{
	public static class Type_Extensions
	{
		public static string GetTag(this Type type) => type.FullName ?? type.Name;
	}
}
