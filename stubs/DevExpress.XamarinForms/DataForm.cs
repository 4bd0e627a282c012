// Stand-in for DevExpress.XamarinForms.DataForm (not served here): only its initializer and XAML namespace are used.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/dataform", "DevExpress.XamarinForms.DataForm")]
namespace DevExpress.XamarinForms.DataForm
{
    public static class Initializer { public static void Init() { } }
}
