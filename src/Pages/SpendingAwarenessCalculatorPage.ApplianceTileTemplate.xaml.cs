/*
 * Builds the item template for the calculator's appliance tiles: each tile is a grid that stacks
 * two coloured background layers, a tinted appliance icon and a daily-kWh label, all bound to the
 * tile's item. The page-level average-household flag can also recolour a tile, and FindStyle
 * resolves label styles from page resources before application resources.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BralaVik.PageModels;
using BralaVik.Services;
using BralaVik.Helpers;
using static BralaVik.Helpers.StyleSheetValues;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;

namespace BralaVik.Pages
{
	public partial class SpendingAwarenessCalculatorPage : BasePage
	{
		/// <summary>
		/// Tile template for an appliance group in the calculator's tiles
		/// </summary>
		private DataTemplate CreateApplianceTileTemplate()
		{
			// The factory runs once per tile, so every tile gets its own grid, triggers and
			// bindings.
			return new DataTemplate(() =>
			{
				var grid = new Grid();

				var itemsBackground = new StackLayout
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					BackgroundColor = BaseColors.BrandColorGrey80
				};
				// Keeps the grey background until the item reports HasItems, then swaps in the
				// item's own BackgroundColor.
				var hasItemsTrigger = new DataTrigger(typeof(StackLayout))
				{
					Binding = new Binding("HasItems"),
					Value = "True"
				};
				hasItemsTrigger.Setters.Add(new Setter
				{
					Property = VisualElement.BackgroundColorProperty,
					Value = new Binding("BackgroundColor")
				});
				itemsBackground.Triggers.Add(hasItemsTrigger);
				// No row or column is set, so every child shares the single cell and later
				// children draw over earlier ones.
				grid.Children.Add(itemsBackground);

				// Transparent by default so the first layer shows through unless the
				// average-household trigger fires.
				var averageHouseholdBackground = new StackLayout
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					BackgroundColor = Color.Transparent
				};
				var averageHouseholdTrigger = new DataTrigger(typeof(StackLayout))
				{
					Binding = new Binding("BindingContext.IsAverageHousehold", source: this),
					Value = "True"
				};
				averageHouseholdTrigger.Setters.Add(new Setter
				{
					Property = VisualElement.BackgroundColorProperty,
					Value = new Binding("BackgroundColor")
				});
				averageHouseholdBackground.Triggers.Add(averageHouseholdTrigger);
				grid.Children.Add(averageHouseholdBackground);

				var applianceImage = new CachedImage
				{
					Margin = new Thickness(6),
					HeightRequest = 40,
					WidthRequest = 40
				};
				applianceImage.SetBinding(CachedImage.SourceProperty, nameof(Helpers.ApplianceList.Image));
				// Solid-colour tint renders every icon as a white silhouette.
				applianceImage.Transformations.Add(new TintTransformation
				{
					HexColor = "#FFFFFF",
					EnableSolidColor = true
				});
				grid.Children.Add(applianceImage);

				var dailyKwhLabel = new Label
				{
					VerticalTextAlignment = TextAlignment.End,
					Style = FindStyle("StatusItemLabelStyle")
				};
				dailyKwhLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(Helpers.ApplianceList.IsSelected));
				// For example, 1.5 becomes "1.50", "Kwh" and "per day" on three lines.
				dailyKwhLabel.SetBinding(Label.TextProperty, new Binding(nameof(Helpers.ApplianceList.TotalDailyKwh), stringFormat: "{0:0.00}\nKwh\nper day"));
				grid.Children.Add(dailyKwhLabel);

				return new ViewCell { View = grid };
			});
		}

		/// <summary>
		/// Page resources win over application resources; a missing key or a non-Style value yields
		/// null.
		/// </summary>
		private Style FindStyle(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value as Style;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value as Style;
			return null;
		}
	}
}
