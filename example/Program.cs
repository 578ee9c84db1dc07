// Stands in for the host CAD program, which is not rebuilt: it loads the subassembly by its full
// name, creates it and calls it in the host's order.
using System;

namespace Host
{
	internal static class Program
	{
		private static void Main()
		{
			Type type = Type.GetType("Subassembly.IND_RailPlatformWithRetainingWall, Subassembly", true);
			object subassembly = Activator.CreateInstance(type);
			foreach (string method in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
			{
				type.GetMethod(method).Invoke(subassembly, null);
			}
		}
	}
}
