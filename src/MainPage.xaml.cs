/*
 * Builds the XAML-defined page, wires button clicks, and lets one button open a frm_HangHoa page
 * on the app's current navigation stack.
 */
using System;
using Xamarin.Forms;

namespace eClinic
{
	public partial class MainPage : ContentPage
	{
		public MainPage()
		{
			// Must run before the subscriptions below, because it creates the btn1, btn5 and btn6
			// fields they use.
			InitializeComponent();
			btn1.Clicked += this.Btn1_Clicked;
			btn5.Clicked += this.Btn5_Clicked;
			btn6.Clicked += this.Btn6_Clicked;
		}

		private void Btn1_Clicked(object sender, EventArgs e)
		{
			Application.Current.MainPage.Navigation.PushAsync(new frm_HangHoa());
		}

		private void Btn5_Clicked(object sender, EventArgs e)
		{

		}

		private void Btn6_Clicked(object sender, EventArgs e)
		{

		}
	}
}
