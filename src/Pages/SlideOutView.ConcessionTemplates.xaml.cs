/*
 * Builds, in code, the two row templates used in this view's lists: concession cards and
 * discounts. Each card row shows the item's DisplayName and CardNumber, with a bin icon that sends
 * the row's item to RemoveConcessionCommand on the view's own BindingContext. Each discount row
 * shows the item's DisplayString after a dash. Each template's factory builds a fresh set of views
 * for every row it realises.
 */
using BralaVik.Converters;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.PageModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Pages
{
    public partial class SlideOutView : ContentView
    {
        private DataTemplate CreateConcessionCardTemplate()
        {
            return new DataTemplate(() =>
            {
                var headerLabel = new Label();
                headerLabel.SetBinding(Label.TextProperty, "DisplayName");
                // Styles are looked up by resource key, so the row follows whatever style that key
                // resolves to, including later changes.
                headerLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelListItemHeader");

                var contentLabel = new Label();
                contentLabel.SetBinding(Label.TextProperty, "CardNumber");
                contentLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelListItemContent");

                var textStack = new StackLayout();
                textStack.Children.Add(headerLabel);
                textStack.Children.Add(contentLabel);

                var removeTap = new TapGestureRecognizer();
                // The source is the view itself, not the row item, so the command is taken from
                // the view's BindingContext while the labels bind to the row.
                removeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoveConcessionCommand", source: this));
                // The "." path passes the row's whole item as the parameter, telling the command
                // which card to remove.
                removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var removeIcon = new Label
                {
                    Text = StyleSheetValues.FontIcons.Bin
                };
                removeIcon.SetDynamicResource(VisualElement.StyleProperty, "FontAwesomeClickIcon");

                var removeStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // The tap is attached to the stack rather than the icon, so the stack's whole
                // area, pushed to the row's end, accepts the tap.
                removeStack.GestureRecognizers.Add(removeTap);
                removeStack.Children.Add(removeIcon);

                var rowStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                rowStack.Children.Add(textStack);
                rowStack.Children.Add(removeStack);

                var cellStack = new StackLayout
                {
                    BackgroundColor = StyleSheetValues.BaseColors.BrandColorWhite,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 15, 0, 0)
                };
                cellStack.Children.Add(rowStack);

                return new ViewCell
                {
                    Height = 55,
                    View = cellStack
                };
            });
        }

        private DataTemplate CreateDiscountTemplate()
        {
            return new DataTemplate(() =>
            {
                var displaySpan = new Span();
                displaySpan.SetBinding(Span.TextProperty, "DisplayString");

                var formattedText = new FormattedString();
                // This literal span has no binding, so every discount line gets the same "- "
                // prefix before the bound text.
                formattedText.Spans.Add(new Span { Text = "- " });
                formattedText.Spans.Add(displaySpan);

                return new ViewCell
                {
                    View = new Label
                    {
                        FormattedText = formattedText
                    }
                };
            });
        }
    }
}
