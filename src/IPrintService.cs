namespace eClinic
{
    /// <summary>
    /// Prints what a WebView shows; the platform's implementation is registered with DependencyService.
    /// </summary>
    public interface IPrintService
    {
        void Print(Xamarin.Forms.WebView viewToPrint);
    }
}
