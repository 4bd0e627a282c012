// Stand-in for DevExpress.XamarinForms.DataGrid (not served here): the grid keeps its rows and reads and writes
// their properties by row handle; nothing is drawn. SendTap delivers a tap on a cell, as a platform would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using TypeConverterAttribute = Xamarin.Forms.TypeConverterAttribute;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/datagrid", "DevExpress.XamarinForms.DataGrid")]
namespace DevExpress.XamarinForms.DataGrid
{
    public static class Initializer { public static void Init() { } }

    public enum EditorShowMode { Never, Tap, DoubleTap, LongPress }
    public enum GridTotalSummaryVisibility { None, Always }
    public enum SummaryType { None, Sum, Min, Max, Count, Average, Custom }
    public enum GroupInterval { Default, Value, Date, DisplayText, Alphabetical }
    public enum AutoFilterCondition { Default, Equals, Contains, StartsWith, Like }
    public enum UpDownIconAlignment { Default, Split, Start, End }
    public enum CustomSummaryProcess { Start, Calculate, Finalize }

    public class DataGridView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(DataGridView));
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();
        /// <summary>
        /// Summaries are only kept here: no total or group summary is ever computed, unlike in the
        /// DevExpress grid.
        /// </summary>
        public ObservableCollection<GridColumnSummary> TotalSummaries { get; } = new ObservableCollection<GridColumnSummary>();
        public ObservableCollection<GridColumnSummary> GroupSummaries { get; } = new ObservableCollection<GridColumnSummary>();
        public ColumnHeaderStyle ColumnHeaderStyle { get; set; }
        public GroupRowStyle GroupRowStyle { get; set; }
        public TotalSummaryStyle TotalSummaryStyle { get; set; }
        public AdvancedColumnLayout AdvancedColumnLayout { get; set; }
        public EditorShowMode EditorShowMode { get; set; }
        public bool IsReadOnly { get; set; }
        public bool ShowAutoFilterRow { get; set; }
        public GridTotalSummaryVisibility TotalSummaryVisibility { get; set; }
        public double TotalSummaryHeight { get; set; }

        public event EventHandler<DataGridGestureEventArgs> Tap;
        public event EventHandler<DataGridGestureEventArgs> TapConfirmed;
        /// <summary>
        /// Nothing in this stub raises ShowingEditor or ValidateCell. The DevExpress grid raises
        /// them when a user opens a cell editor and when an edit is committed.
        /// </summary>
        public event EventHandler<ShowingEditorEventArgs> ShowingEditor;
        public event EventHandler<DataGridValidationEventArgs> ValidateCell;

        /// <summary>The data rows in the order shown: sorted by the grouped columns, if any.</summary>
        public IList<object> Rows
        {
            get
            {
                var rows = (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
                // Grouping here only sorts the rows. Unlike the DevExpress grid, no group rows are
                // added, and GroupInterval is ignored, so values compare as text in the current
                // culture: the numbers 9 and 10 order as "10", "9". Grouped columns are applied
                // last to first with a stable sort, so the first grouped column ends up as the
                // main key.
                foreach (var column in Columns.Where(c => c.IsGrouped).Reverse())
                    rows = rows.OrderBy(r => Read(r, column.FieldName)?.ToString(), StringComparer.CurrentCulture).ToList();
                return rows;
            }
        }

        static object Read(object row, string field) => row?.GetType().GetProperty(field)?.GetValue(row);

        public object GetRowItem(int rowHandle) => rowHandle >= 0 && rowHandle < Rows.Count ? Rows[rowHandle] : null;

        public object GetCellValue(int rowHandle, string fieldName) => Read(GetRowItem(rowHandle), fieldName);

        public void SetCellValue(int rowHandle, string fieldName, object value)
        {
            var row = GetRowItem(rowHandle);
            var property = row?.GetType().GetProperty(fieldName);
            if (property == null) return;
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(row, value == null ? null : Convert.ChangeType(value, type));
        }

        /// <summary>A tap on a cell: Tap, then TapConfirmed, as the platform raises them.</summary>
        public void SendTap(int rowHandle, string fieldName)
        {
            Tap?.Invoke(this, new DataGridGestureEventArgs(rowHandle, fieldName));
            // Here TapConfirmed follows every Tap at once, while the DevExpress grid raises it
            // only when the tap is not followed by a second one.
            TapConfirmed?.Invoke(this, new DataGridGestureEventArgs(rowHandle, fieldName));
        }
    }

    public class DataGridGestureEventArgs : EventArgs
    {
        public DataGridGestureEventArgs(int rowHandle, string fieldName) { RowHandle = rowHandle; FieldName = fieldName; }
        public int RowHandle { get; }
        public string FieldName { get; }
    }

    public class ShowingEditorEventArgs : EventArgs
    {
        public string FieldName { get; set; }
    }

    public class DataGridValidationEventArgs : EventArgs
    {
        public string FieldName { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
    }

    public class CustomSummaryEventArgs : EventArgs
    {
        public string FieldName { get; set; }
        public bool IsTotalSummary { get; set; }
        public CustomSummaryProcess SummaryProcess { get; set; }
        public object FieldValue { get; set; }
        public object TotalValue { get; set; }
    }

    public class GridColumnSummary : BindableObject
    {
        public string FieldName { get; set; }
        public SummaryType Type { get; set; }
        public string DisplayFormat { get; set; }
    }

    public class AdvancedColumnLayout : BindableObject
    {
        public ColumnDefinitionCollection ColumnDefinitions { get; } = new ColumnDefinitionCollection();
        public RowDefinitionCollection RowDefinitions { get; } = new RowDefinitionCollection();
    }

    public abstract class StyleBase : BindableObject
    {
        public Color BackgroundColor { get; set; }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Color FontColor { get; set; }
        public double HorizontalLineThickness { get; set; }
        public Thickness Padding { get; set; }
    }
    public class ColumnHeaderStyle : StyleBase { }
    public class GroupRowStyle : StyleBase { }
    public class TotalSummaryStyle : StyleBase { }

    public abstract class GridColumn : BindableObject
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get; set; }
        public Color FontColor { get; set; }
        public bool IsReadOnly { get; set; }
        public TextAlignment HorizontalContentAlignment { get; set; }
        public bool IsGrouped { get; set; }
        public GroupInterval GroupInterval { get; set; }
        public AutoFilterCondition AutoFilterCondition { get; set; }
        public string DisplayFormat { get; set; }
        public bool AllowSort { get; set; }
        public double MinWidth { get; set; }
        public DataTemplate HeaderContentTemplate { get; set; }
    }
    public class TextColumn : GridColumn { }
    public class DateColumn : GridColumn { }
    public class CheckBoxColumn : GridColumn { }
    public class NumberColumn : GridColumn
    {
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public bool IsUpDownIconVisible { get; set; }
        public UpDownIconAlignment UpDownIconAlignment { get; set; }
        public bool AllowLooping { get; set; }
    }
    public class ComboBoxColumn : GridColumn
    {
        public IEnumerable ItemsSource { get; set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public string PlaceholderText { get; set; }
    }
    public class TemplateColumn : GridColumn
    {
        public DataTemplate DisplayTemplate { get; set; }
    }
}
