/*
 * Builds the list cell for one appliance entry: a framed card with a name field and a delete icon,
 * then two rows of numeric up-down controls for quantity, wattage, hours and minutes. Each control
 * binds to a property of the cell's BindingContext, the appliance item. Styles are looked up by
 * walking parentValues in order, then the application's resources. The delete tap is bound to a
 * command on the page's BindingContext, and the page is also found in parentValues, so
 * parentValues must be filled before LoadDataTemplate runs.
 */
using System;
using BralaVik.Helpers;
using BralaVik.PageModels;
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class SpendingAwarenessCalculatorPage : BasePage
    {
        private sealed partial class ApplianceItemTemplate
        {
            /// <summary>
            /// The template's ancestors, nearest first, and the page it belongs to.
            /// </summary>
            internal object[] parentValues;
            internal object root;

            /// <summary>
            /// Each call builds a fresh, independent view tree, so every list row gets its own
            /// controls. Relative binding paths resolve against whatever item the cell is later
            /// given as BindingContext. The cell is returned as object.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var frame = new Frame
                {
                    Margin = new Thickness(0, 0, 0, 5)
                };
                // The `as Style` cast gives null when the key is missing or the resource is not a
                // Style, so the frame then keeps no explicit style.
                frame.Style = FindResource("FrameListItem") as Style;

                var content = new StackLayout();

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var nameEntry = new Entry
                {
                    Placeholder = "Name",
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Two-way, so text typed here is written back to the item's Title.
                nameEntry.SetBinding(Entry.TextProperty, "Title", BindingMode.TwoWay);
                header.Children.Add(nameEntry);

                var deleteButton = new StackLayout
                {
                    Padding = new Thickness(20, 5, 5, 20),
                    Margin = new Thickness(20, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.End
                };

                var deleteTap = new TapGestureRecognizer();
                // The cell's BindingContext is the item, not the page model. The command therefore
                // has to come from the page's own BindingContext, reached through the page found
                // by FindPage.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DeleteApplianceItemCommand", source: FindPage()));
                // "." binds the whole item as the parameter, so the shared delete command knows
                // which row to remove.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                deleteButton.GestureRecognizers.Add(deleteTap);

                var deleteIcon = new Label
                {
                    Text = StyleSheetValues.FontIcons.Bin
                };
                deleteIcon.Style = FindResource("FontAwesomeClickIcon") as Style;
                deleteButton.Children.Add(deleteIcon);

                header.Children.Add(deleteButton);
                content.Children.Add(header);

                var firstRow = new StackLayout
                {
                    Margin = new Thickness(0, 8, 0, 0),
                    Orientation = StackOrientation.Horizontal
                };

                var quantityColumn = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start
                };
                quantityColumn.Children.Add(CreateCaption("Quantity"));

                var quantity = new SfNumericUpDown
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    HeightRequest = 30
                };
                quantity.SetBinding(SfNumericUpDown.ValueProperty, "Amount");
                // Quantity can be raised to at most 99.
                quantity.Maximum = 99;
                quantityColumn.Children.Add(quantity);
                firstRow.Children.Add(quantityColumn);

                var wattageColumn = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start
                };
                wattageColumn.Children.Add(CreateCaption("Wattage"));

                var wattage = new SfNumericUpDown();
                wattage.SetBinding(SfNumericUpDown.ValueProperty, "Wattage");
                wattage.HeightRequest = 30;
                // Each up or down press moves the wattage by 10, for example from 100 to 110, and
                // the value is capped at 9999.
                wattage.StepValue = 10;
                wattage.Maximum = 9999;
                // Width is fixed per platform: 120 on iOS, 130 on Android, and 0 on any other
                // platform.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        wattage.WidthRequest = 120;
                        break;
                    case Device.Android:
                        wattage.WidthRequest = 130;
                        break;
                    default:
                        wattage.WidthRequest = 0;
                        break;
                }
                wattageColumn.Children.Add(wattage);
                firstRow.Children.Add(wattageColumn);

                content.Children.Add(firstRow);

                var secondRow = new StackLayout
                {
                    Margin = new Thickness(0, 8, 0, 0),
                    Orientation = StackOrientation.Horizontal
                };

                var hoursColumn = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start
                };
                hoursColumn.Children.Add(CreateCaption("Hours"));

                var hours = new SfNumericUpDown
                {
                    Margin = new Thickness(0, 0, 10, 0)
                };
                hours.SetBinding(SfNumericUpDown.ValueProperty, "HoursUsedPerDay");
                hours.HeightRequest = 30;
                // Hours per day are capped at 24.
                hours.Maximum = 24;
                hoursColumn.Children.Add(hours);
                secondRow.Children.Add(hoursColumn);

                var minutesColumn = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start
                };
                minutesColumn.Children.Add(CreateCaption("Minutes"));

                var minutes = new SfNumericUpDown();
                minutes.SetBinding(SfNumericUpDown.ValueProperty, "MinutesUsedPerDay");
                minutes.HeightRequest = 30;
                minutes.Minimum = -1;
                minutes.Maximum = 60;
                minutesColumn.Children.Add(minutes);
                secondRow.Children.Add(minutesColumn);

                content.Children.Add(secondRow);

                frame.Content = content;
                cell.View = frame;
                return cell;
            }

            /// <summary>
            /// Makes the caption label placed above each numeric control, centred on both axes.
            /// </summary>
            private static Label CreateCaption(string text)
            {
                return new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = text
                };
            }

            /// <summary>
            /// Array.Find returns the first entry that is a SpendingAwarenessCalculatorPage, or
            /// null when none is present. It throws ArgumentNullException if parentValues itself is
            /// null.
            /// </summary>
            private object FindPage()
            {
                return Array.Find(parentValues, value => value is SpendingAwarenessCalculatorPage);
            }

            /// <summary>
            /// Searches the entries of parentValues in array order and returns the first match. A
            /// key defined on an earlier entry therefore wins over the same key defined further
            /// along. Entries that are not VisualElements, or that have no Resources, are skipped.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element
                        && element.Resources != null
                        && element.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }

                // Falls back to application-wide resources only when no ancestor defines the key.
                // Each null check lets the lookup end quietly with null when there is no current
                // application or no resources.
                if (Application.Current != null
                    && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }

                return null;
            }
        }
    }
}
