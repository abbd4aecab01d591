/*
 * Declares an internal class that holds no state and has only an empty public constructor.
 */
namespace JalriZa
{
	internal class Endpoints
	{
		public Endpoints()
		{
		}
	}
}
