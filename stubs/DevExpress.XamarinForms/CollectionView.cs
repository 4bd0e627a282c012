// Stand-in for DevExpress.XamarinForms.CollectionView (not served here): the list keeps its items; SendTap
// delivers a tap on one, as a platform would. Nothing is drawn.
using System;
using System.Collections;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/collectionview", "DevExpress.XamarinForms.CollectionView")]
namespace DevExpress.XamarinForms.CollectionView
{
    public static class Initializer { public static void Init() { } }

    public enum SelectionMode { None, Single, Multiple }

    public class DXCollectionView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DXCollectionView));
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public event EventHandler<CollectionViewGestureEventArgs> Tap;

        /// <summary>
        /// Only Tap fires here. SelectionMode is kept, but no item ever becomes selected, whereas
        /// the DevExpress list selects a tapped item when its mode allows it.
        /// </summary>
        public void SendTap(object item) => Tap?.Invoke(this, new CollectionViewGestureEventArgs(item));
    }

    public class CollectionViewGestureEventArgs : EventArgs
    {
        public CollectionViewGestureEventArgs(object item) { Item = item; }
        public object Item { get; }
    }
}
