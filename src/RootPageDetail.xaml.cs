/*
 * Content page whose code only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorbeRo
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class RootPageDetail : ContentPage
	{
		public RootPageDetail ()
		{
			InitializeComponent ();
		}
	}
}
