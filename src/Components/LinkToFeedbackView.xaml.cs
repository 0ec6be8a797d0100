/*
 * Defines a Xamarin.Forms content view that takes a command and a text as bindable properties,
 * plus a text color held in a plain field. Each setter returns early when the new value equals the
 * current one. Otherwise it stores the value and raises PropertyChanged, so bindings reading the
 * property refresh.
 */
using System;
using System.Windows.Input;
using BralaVik.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkToFeedbackView : ContentView
    {
        /// <summary>
        /// Being a bindable property, Command can be a binding target; it defaults to null and
        /// flows one way, from source to view.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(LinkToFeedbackView), default(ICommand), BindingMode.OneWay);
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                if (Equals(Command, value))
                    return;

                SetValue(CommandProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty ContentTextProperty = BindableProperty.Create(nameof(ContentText), typeof(string), typeof(LinkToFeedbackView), default(string), BindingMode.OneWay);
        public string ContentText
        {
            get { return (string)GetValue(ContentTextProperty); }
            set
            {
                // string.Equals compares ordinally and treats two nulls as equal, so assigning
                // null over null changes nothing.
                if (string.Equals(ContentText, value))
                    return;

                SetValue(ContentTextProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike Command and ContentText, this is a plain field, so it cannot be a binding target;
        /// it starts at the stylesheet's function text color.
        /// </summary>
        Color contentTextColor = StyleSheetValues.FunctionColors.Text;
        public Color ContentTextColor
        {
            get { return contentTextColor; }
            set
            {
                if (contentTextColor == value)
                    return;

                contentTextColor = value;
                OnPropertyChanged();
            }
        }

        public LinkToFeedbackView()
        {
            InitializeComponent();
        }
    }
}
