// Stand-in for DevExpress.XamarinForms.Charts (not served here): the chart classes hold their series and data
// adapters, which take the chart's binding context; nothing is drawn.
using System.Collections;
using System.Collections.ObjectModel;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/charts", "DevExpress.XamarinForms.Charts")]
namespace DevExpress.XamarinForms.Charts
{
    public static class Initializer { public static void Init() { } }

    public enum AxisLabelPosition { Outside, Inside }
    public enum BarSeriesLabelPosition { Inside, Outside, InsideBase }
    public enum PieSeriesLabelPosition { Inside, Outside, TwoColumns }
    public enum LegendOrientation { Horizontal, Vertical }
    public enum LegendHorizontalPosition { Left, Center, Right, LeftOutside, RightOutside }
    public enum LegendVerticalPosition { Top, Center, Bottom, TopOutside, BottomOutside }
    public enum ValueType { Value, Double }

    public abstract class ChartBase : View
    {
        public ObservableCollection<BindableObject> Series { get; } = new ObservableCollection<BindableObject>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var series in Series) SetInheritedBindingContext(series, BindingContext);
        }
    }
    public class ChartView : ChartBase { public AxisBase AxisY { get; set; } }
    public class PieChartView : ChartBase
    {
        public Legend Legend { get; set; }
        public PieHint Hint { get; set; }
    }

    public abstract class AxisBase : BindableObject { public AxisLabel Label { get; set; } }
    public class NumericAxisY : AxisBase { }
    public class AxisLabel : BindableObject
    {
        public string TextFormat { get; set; }
        public AxisLabelPosition Position { get; set; }
    }

    public abstract class DataAdapterBase : BindableObject
    {
        /// <summary>
        /// DataSource is the only bindable property of these chart classes. All other properties
        /// are plain, so a XAML {Binding} on one of them fails to load here, whereas the DevExpress
        /// classes back such properties with bindable properties.
        /// </summary>
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(DataAdapterBase));
        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
    }
    public class SeriesDataAdapter : DataAdapterBase
    {
        public string ArgumentDataMember { get; set; }
        public ObservableCollection<ValueDataMember> ValueDataMembers { get; } = new ObservableCollection<ValueDataMember>();
    }
    public class PieSeriesDataAdapter : DataAdapterBase
    {
        public string LabelDataMember { get; set; }
        public string ValueDataMember { get; set; }
    }
    public class ValueDataMember : BindableObject
    {
        public ValueType Type { get; set; }
        public string Member { get; set; }
    }

    public abstract class SeriesBase<TAdapter> : BindableObject where TAdapter : DataAdapterBase
    {
        public TAdapter Data { get; set; }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Data != null) SetInheritedBindingContext(Data, BindingContext);
        }
    }
    public abstract class XYSeries : SeriesBase<SeriesDataAdapter> { }
    public class BarSeries : XYSeries { public BarSeriesLabel Label { get; set; } }
    public class LineSeries : XYSeries
    {
        public bool MarkersVisible { get; set; }
        public MarkerSeriesLabel Label { get; set; }
    }
    public class PieSeries : SeriesBase<PieSeriesDataAdapter>
    {
        public PieSeriesLabel Label { get; set; }
        public PieSeriesHintOptions HintOptions { get; set; }
    }
    public class DonutSeries : PieSeries { }

    public abstract class SeriesLabelBase : BindableObject
    {
        public string TextPattern { get; set; }
        public double Indent { get; set; }
    }
    public abstract class BarSeriesLabelBase : SeriesLabelBase { public SeriesLabelStyle Style { get; set; } }
    public class BarSeriesLabel : BarSeriesLabelBase { public BarSeriesLabelPosition Position { get; set; } }
    public class MarkerSeriesLabel : SeriesLabelBase
    {
        public double Angle { get; set; }
        public SeriesLabelStyle Style { get; set; }
    }
    public class PieSeriesLabel : SeriesLabelBase { public PieSeriesLabelPosition Position { get; set; } }
    public class PieSeriesHintOptions : BindableObject { public string PointTextPattern { get; set; } }
    public class PieHint : BindableObject { public bool Enabled { get; set; } }
    public class Legend : BindableObject
    {
        public LegendOrientation Orientation { get; set; }
        public LegendHorizontalPosition HorizontalPosition { get; set; }
        public LegendVerticalPosition VerticalPosition { get; set; }
    }

    public abstract class TextElementStyleBase : BindableObject { public TextStyle TextStyle { get; set; } }
    public class SeriesLabelStyle : TextElementStyleBase { }
    public class TextStyle : BindableObject
    {
        public Color Color { get; set; }
        public double Size { get; set; }
    }
}
