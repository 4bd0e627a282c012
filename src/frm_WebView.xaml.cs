/*
 * Builds a fixed HTML snippet into its web view, hands that view to the platform print service
 * while the page is being constructed, and then removes itself from the navigation stack as soon
 * as it appears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eClinic
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class frm_WebView : ContentPage
	{
		public frm_WebView ()
		{
			InitializeComponent ();
            
            HtmlWebViewSource html = new HtmlWebViewSource();
            try
            {
                html.Html = "<meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'/>abc";
            }
            catch
            {   
                html.Html = "Chưa có thông tin chi tiết";
            }
            WView.Source = html;

            IPrintService printService = DependencyService.Get<IPrintService>();

            printService.Print(WView);
           
        }

        protected async override void OnAppearing()
        {
            // Printing was already requested in the constructor, so the page can leave the stack
            // on first display; the pop is awaited before base.OnAppearing runs.
            await Navigation.PopAsync();
            base.OnAppearing();
         
        }

        void Browser_Navigated(object sender, WebNavigatedEventArgs e)
        {
        }
    }
}
