using System.Threading.Tasks;
using PerpetualEngine.Storage;
using Xamarin.Forms;

namespace JalriZa
{
	class SwitchMainPage
	{
		/// <summary>
		/// This method is used to replace the application's main page with the given view
		/// </summary>
		/// <param name="p">P is the view to switch to</param>
		/// <returns>Return true if the Main Page is correctly switched with the new view</returns>
		public static async Task<bool> Switch(Page p)
		{
			// Application.Current must already exist when this is called; otherwise this access
			// throws.
			if(Application.Current.MainPage == null)
			{
				Application.Current.MainPage = p;
			}
			else
			{
				Application.Current.MainPage = p; 
			}
			// The result is always true, even if the page is unchanged.
			return true;
		}
	}
}
