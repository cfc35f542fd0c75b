using System.Collections.Generic;
using Plugin.Iconize;

namespace DipendenteAppCross.Core
{
	/// <summary>
	/// Collection of Custom Icons
	/// </summary>
	public sealed class CustomCollection
	{
		/// <summary>
		/// Icon lists
		/// </summary>
		public static IList<IIcon> Icons { get; } = new List<IIcon>();

		/// <summary>
		/// Runs once before Icons is first read. Each name maps to a code in the Unicode private
		/// use area.
		/// </summary>
		static CustomCollection()
		{
            Icons.Add("my-telvemex-logo-inverse", '\ue800');
            Icons.Add("my-quasato-app-inverse", '\ue801');
            Icons.Add("my-puli-app-inverse", '\ue802');
        }
	}
}
