// Stand-in for DevExpress.XamarinForms.Editors (not served here): the editors keep their values and raise
// their change events at once; nothing is drawn. Send* methods deliver what a platform would (a tap).
using System;
using System.Collections;
using System.ComponentModel;
using Xamarin.Forms;
using TypeConverterAttribute = Xamarin.Forms.TypeConverterAttribute;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/editors", "DevExpress.XamarinForms.Editors")]
namespace DevExpress.XamarinForms.Editors
{
    /// <summary>
    /// Empty here; in the library, Init must be called before its editors are used.
    /// </summary>
    public static class Initializer { public static void Init() { } }

    public enum CornerMode { Round, Cut }

    internal static class Bp
    {
        public static BindableProperty Of<TOwner, T>(string name, T def = default, BindableProperty.BindingPropertyChangedDelegate changed = null)
            => BindableProperty.Create(name, typeof(T), typeof(TOwner), def, propertyChanged: changed);
    }

    /// <summary>What every editor has: its label, placeholder, fonts and error state.</summary>
    public class EditBase : View
    {
        public static readonly BindableProperty LabelTextProperty = Bp.Of<EditBase, string>(nameof(LabelText));
        public static readonly BindableProperty LabelFontSizeProperty = Bp.Of<EditBase, double>(nameof(LabelFontSize));
        public static readonly BindableProperty TextFontSizeProperty = Bp.Of<EditBase, double>(nameof(TextFontSize));
        public static readonly BindableProperty BottomTextFontSizeProperty = Bp.Of<EditBase, double>(nameof(BottomTextFontSize));
        public static readonly BindableProperty TextFontFamilyProperty = Bp.Of<EditBase, string>(nameof(TextFontFamily));
        public static readonly BindableProperty TextColorProperty = Bp.Of<EditBase, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty PlaceholderTextProperty = Bp.Of<EditBase, string>(nameof(PlaceholderText));
        public static readonly BindableProperty IsLabelFloatingProperty = Bp.Of<EditBase, bool>(nameof(IsLabelFloating), true);
        public static readonly BindableProperty StartIconProperty = Bp.Of<EditBase, ImageSource>(nameof(StartIcon));
        public static readonly BindableProperty ErrorTextProperty = Bp.Of<EditBase, string>(nameof(ErrorText));
        public static readonly BindableProperty HasErrorProperty = Bp.Of<EditBase, bool>(nameof(HasError));
        public static readonly BindableProperty HelpTextProperty = Bp.Of<EditBase, string>(nameof(HelpText));
        public static readonly BindableProperty HelpTextColorProperty = Bp.Of<EditBase, Color>(nameof(HelpTextColor), Color.Default);

        public string LabelText { get => (string)GetValue(LabelTextProperty); set => SetValue(LabelTextProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double LabelFontSize { get => (double)GetValue(LabelFontSizeProperty); set => SetValue(LabelFontSizeProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double TextFontSize { get => (double)GetValue(TextFontSizeProperty); set => SetValue(TextFontSizeProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double BottomTextFontSize { get => (double)GetValue(BottomTextFontSizeProperty); set => SetValue(BottomTextFontSizeProperty, value); }
        public string TextFontFamily { get => (string)GetValue(TextFontFamilyProperty); set => SetValue(TextFontFamilyProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string PlaceholderText { get => (string)GetValue(PlaceholderTextProperty); set => SetValue(PlaceholderTextProperty, value); }
        public bool IsLabelFloating { get => (bool)GetValue(IsLabelFloatingProperty); set => SetValue(IsLabelFloatingProperty, value); }
        public ImageSource StartIcon { get => (ImageSource)GetValue(StartIconProperty); set => SetValue(StartIconProperty, value); }
        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }
        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
        public string HelpText { get => (string)GetValue(HelpTextProperty); set => SetValue(HelpTextProperty, value); }
        public Color HelpTextColor { get => (Color)GetValue(HelpTextColorProperty); set => SetValue(HelpTextColorProperty, value); }

        /// <summary>The user leaves the editor: raises Unfocused as a platform would.</summary>
        public void SendUnfocused()
        {
            ((IVisualElementController)this).SetValueFromRenderer(IsFocusedPropertyKey, true);
            ((IVisualElementController)this).SetValueFromRenderer(IsFocusedPropertyKey, false);
        }
    }

    public class TextEditBase : EditBase
    {
        public static readonly BindableProperty TextProperty = Bp.Of<TextEditBase, string>(nameof(Text));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    public class TextEdit : TextEditBase { }

    public class PasswordEdit : TextEditBase { }

    public class NumericEdit : EditBase
    {
        public static readonly BindableProperty ValueProperty = Bp.Of<NumericEdit, decimal?>(nameof(Value));
        public decimal? Value { get => (decimal?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public string DisplayFormat { get; set; }
        public decimal MinValue { get; set; } = decimal.MinValue;
        public decimal MaxValue { get; set; } = decimal.MaxValue;
    }

    public class DateEdit : EditBase
    {
        public static readonly BindableProperty DateProperty = Bp.Of<DateEdit, DateTime?>(nameof(Date), null,
            (b, o, n) => ((DateEdit)b).DateChanged?.Invoke(b, EventArgs.Empty));
        public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public string DisplayFormat { get; set; }
        public DateTime MinDate { get; set; } = DateTime.MinValue;
        public DateTime MaxDate { get; set; } = DateTime.MaxValue;
        public event EventHandler DateChanged;
    }

    /// <summary>A drop-down list: SelectedValue is the ValueMember of the chosen item of ItemsSource.</summary>
    public class ComboBoxEdit : EditBase
    {
        public static readonly BindableProperty ItemsSourceProperty = Bp.Of<ComboBoxEdit, IEnumerable>(nameof(ItemsSource));
        public static readonly BindableProperty SelectedValueProperty = Bp.Of<ComboBoxEdit, object>(nameof(SelectedValue), null,
            (b, o, n) => ((ComboBoxEdit)b).SelectionChanged?.Invoke(b, EventArgs.Empty));
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedValue { get => GetValue(SelectedValueProperty); set => SetValue(SelectedValueProperty, value); }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public event EventHandler SelectionChanged;
        public event EventHandler<HandledEventArgs> Tap;

        /// <summary>The place in ItemsSource of the chosen item (-1: none); set, chooses the item at that place.</summary>
        public int SelectedIndex
        {
            get
            {
                int i = 0;
                if (ItemsSource != null) foreach (var item in ItemsSource) { if (Equals(ValueOf(item), SelectedValue)) return i; i++; }
                return -1;
            }
            set
            {
                int i = 0;
                object found = null;
                if (ItemsSource != null) foreach (var item in ItemsSource) { if (i++ == value) found = item; }
                SelectedValue = ValueOf(found);
            }
        }

        object ValueOf(object item) => item == null || ValueMember == null ? item : item.GetType().GetProperty(ValueMember)?.GetValue(item);

        /// <summary>A tap on the editor, as the platform would raise it.</summary>
        public void SendTap() => Tap?.Invoke(this, new HandledEventArgs());
    }

    public class CheckEdit : View
    {
        public static readonly BindableProperty IsCheckedProperty = Bp.Of<CheckEdit, bool?>(nameof(IsChecked), false);
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public string Label { get; set; }
        public FontAttributes LabelFontAttributes { get; set; }
        [TypeConverter(typeof(FontSizeConverter))]
        public double LabelFontSize { get; set; }
        public TextAlignment LabelVerticalAlignment { get; set; }
    }

    public class SimpleButton : View
    {
        public static readonly BindableProperty TextProperty = Bp.Of<SimpleButton, string>(nameof(Text));
        public static readonly BindableProperty FontSizeProperty = Bp.Of<SimpleButton, double>(nameof(FontSize));
        public static readonly BindableProperty HorizontalContentAlignmentProperty = Bp.Of<SimpleButton, TextAlignment>(nameof(HorizontalContentAlignment));
        public static readonly BindableProperty VerticalContentAlignmentProperty = Bp.Of<SimpleButton, TextAlignment>(nameof(VerticalContentAlignment));
        public static readonly BindableProperty BorderThicknessProperty = Bp.Of<SimpleButton, double>(nameof(BorderThickness));
        public static readonly BindableProperty BorderColorProperty = Bp.Of<SimpleButton, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty TextColorProperty = Bp.Of<SimpleButton, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty PressedBackgroundColorProperty = Bp.Of<SimpleButton, Color>(nameof(PressedBackgroundColor), Color.Default);
        public static readonly BindableProperty CornerModeProperty = Bp.Of<SimpleButton, CornerMode>(nameof(CornerMode));
        public static readonly BindableProperty CornerRadiusProperty = Bp.Of<SimpleButton, double>(nameof(CornerRadius));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public TextAlignment HorizontalContentAlignment { get => (TextAlignment)GetValue(HorizontalContentAlignmentProperty); set => SetValue(HorizontalContentAlignmentProperty, value); }
        public TextAlignment VerticalContentAlignment { get => (TextAlignment)GetValue(VerticalContentAlignmentProperty); set => SetValue(VerticalContentAlignmentProperty, value); }
        public double BorderThickness { get => (double)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color PressedBackgroundColor { get => (Color)GetValue(PressedBackgroundColorProperty); set => SetValue(PressedBackgroundColorProperty, value); }
        public CornerMode CornerMode { get => (CornerMode)GetValue(CornerModeProperty); set => SetValue(CornerModeProperty, value); }
        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public ImageSource Icon { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public event EventHandler Clicked;

        /// <summary>A tap on the button, as the platform would raise it.</summary>
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }
}
