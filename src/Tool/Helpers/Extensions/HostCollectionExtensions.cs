using System;
using System.Collections.Generic;
using System.Linq;
using WakeOnLan.Tool.Model;

namespace WakeOnLan.Tool.Helpers.Extensions;

public static class HostCollectionExtensions
{
	/// <summary>
	/// The hosts in which a string property, not named in exclusions (in any case), contains the term, ignoring case.
	/// </summary>
	public static IEnumerable<Host> SearchThroughCollection(this IEnumerable<Host> hosts, string term, List<string> exclusions)
	{
		if (string.IsNullOrEmpty(term))
			return hosts;

		var properties = typeof(Host).GetProperties()
			.Where(p => p.PropertyType == typeof(string) &&
			            !exclusions.Any(e => e.Equals(p.Name, StringComparison.OrdinalIgnoreCase)))
			.ToList();

		return hosts.Where(host => properties.Any(p =>
			((string)p.GetValue(host))?.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0));
	}
}
