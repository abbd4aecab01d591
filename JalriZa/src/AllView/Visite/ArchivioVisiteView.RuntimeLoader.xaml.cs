/*
 * Defines a content view whose XAML skips build-time compilation, so its constructor builds its
 * components through a runtime initialization call.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Linq;

 

using System.Net.Http;


using JalriZa.PCL;

namespace JalriZa.AllView.Visite
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class ArchivioVisiteView : ContentView, IConfigurationSerializer
    {


        public ArchivioVisiteView ()
		{
			this.__InitComponentRuntime ();
        }
    }
}
