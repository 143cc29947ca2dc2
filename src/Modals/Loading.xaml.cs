/*
 * Code-behind for a StackLayout whose layout is compiled from XAML at build time.
 */
using Xamarin.Forms.Xaml;

namespace ZenneBex.Modals
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Loading : Xamarin.Forms.StackLayout
	{
		public Loading()
		{
			InitializeComponent ();
		}
	}
}
