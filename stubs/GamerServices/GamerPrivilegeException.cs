// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.GamerPrivilegeException: thrown
// when the gamer may not do what was asked.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
	public class GamerPrivilegeException : Exception
	{
		public GamerPrivilegeException()
			: base("The gamer does not have the privilege to do this.")
		{
		}
	}
}
