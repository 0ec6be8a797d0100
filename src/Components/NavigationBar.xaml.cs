/*
 * A tab bar view that turns a comma-separated string of tab names into a row of equal-width
 * tappable frames, highlights one as selected and reports taps through the bound Command. Changes
 * to Buttons or DefaultButton, and any ButtonSelectionChangedMessage, rebuild the grid through
 * UpdateButtons. After a rebuild, UpdateButtons selects the default or first tab without running
 * the command. HandleTap restyles every frame in Frames and runs Command with the tapped name, and
 * both methods post their work to the main thread.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using BralaVik.AppConstants;
using BralaVik.Helpers;

namespace BralaVik.Components
{
	public partial class NavigationBar : ContentView
    {
		/// <summary>
		/// Sending this message with sender type object makes every live bar rebuild its tabs,
		/// whatever the payload.
		/// </summary>
		public const string ButtonSelectionChangedMessage = "ButtonSelectionChangedMessage";

		// Comma delineated list of tabs
		public static readonly BindableProperty ButtonsProperty = BindableProperty.Create("Buttons", typeof(string), typeof(NavigationBar), null, BindingMode.TwoWay, propertyChanged: null);
		public string Buttons
		{
			get { return (string)GetValue(ButtonsProperty); }
			set
			{
				// An ordinal match with the current value returns early, so neither SetValue nor
				// the extra notification runs.
				if (String.Equals(Buttons, value, StringComparison.Ordinal))
					return;
				SetValue(ButtonsProperty, value);
				OnPropertyChanged(this, AEV.Buttons);
			}
		}

		public static readonly BindableProperty DefaultButtonProperty = BindableProperty.Create("DefaultButton", typeof(string), typeof(NavigationBar), null, BindingMode.TwoWay, propertyChanged: null);
		public string DefaultButton
		{
			get { return (string)GetValue(DefaultButtonProperty); }
			set
			{
				if (String.Equals(DefaultButton, value, StringComparison.Ordinal))
					return;

				SetValue(DefaultButtonProperty, value);
                OnPropertyChanged(this, AEV.DefaultButton);
			}
		}

        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(NavigationBar), null, BindingMode.TwoWay, propertyChanged: null);
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                if (Equals(Command, value))
                    return;

                SetValue(CommandProperty, value);
                OnPropertyChanged(this, AEV.Command);
            }
        }

        /// <summary>
        /// Holds the tab frames of the current grid in column order, and HandleTap scans it to
        /// restyle them; the tray frame is not included.
        /// </summary>
        private List<Frame> Frames = new List<Frame>();

        public NavigationBar()
        {
			InitializeComponent();

			// Watch for any updates to attributes of this view
			PropertyChanged += OnPropertyChanged;

            // Watch for updates from the same composite View
            MessagingCenter.Subscribe<Object>(this, ButtonSelectionChangedMessage, (obj) =>
            {
                UpdateButtons();
            });
		}

		//===================================================================================
		// Private methods
		//===================================================================================

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Buttons":
				case "SelectedButton":
				case "DefaultButton":
					// Split would fail on null, so nothing is built until a list is set.
					if (Buttons != null)
						UpdateButtons();
					break;
				default:
					break;
			}
		}

		private void UpdateButtons()
		{
			Device.BeginInvokeOnMainThread(() =>
				{
				try
				{
					// "Home,Search" gives two tabs; spaces are kept, so "Home, Search" gives a
					// second label of " Search".
					string[] buttons = Buttons.Split(',');

					Grid grid = new Grid()
					{
						Margin = new Thickness(10, 0, 10, 0),
						HorizontalOptions = LayoutOptions.Fill,
						VerticalOptions = LayoutOptions.Fill,
						ColumnDefinitions = new ColumnDefinitionCollection()
					};
					grid.RowDefinitions.Add(new RowDefinition());

					// Each tab gets one equal star-width column; the tray added next spans all of
					// them beneath the buttons.
					foreach (string button in buttons)
						grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });


					// Create the tray (which makes it appear selected)
					grid.Children.Add(new Frame
					{
						Style = Application.Current.Resources["TabHeader"] as Style
					}
					, 0, buttons.Length, 0, 1);

					// Clearing first keeps Frames matched to the new grid, so frames from the old
					// grid are no longer restyled.
					Frames.Clear();

					int columnNumber = 0;

					// Create the buttons
					foreach (string s in buttons)
					{
						Frame frame = new Frame
						{
							Style = Application.Current.Resources["TabHeader"] as Style,
							Content = new Label
							{
								Text = s,
								Style = Application.Current.Resources["TabHeaderText"] as Style
							},
							GestureRecognizers =
							{
								new TapGestureRecognizer()
								{
									// CommandParameter s arrives here as buttonName, so a tap
									// reports the label text.
									Command = new Command<string>( (string buttonName) =>
									{
										HandleTap(buttonName);
									}),
									CommandParameter = s
								}
							}
						};

						grid.Children.Add(frame, columnNumber, 0);

						Frames.Add(frame);
                        columnNumber++;
					}

					Content = grid;

					// This falls back to the first tab when DefaultButton is null, and sendCommand
					// false only updates the look; a DefaultButton not in the list leaves every
					// tab unfocused.
					HandleTap(DefaultButton ?? buttons.FirstOrDefault(), sendCommand: false);
				}
				catch (Exception e)
				{
					// On failure the error is logged and the rebuild stops.
					Logging.GetInstance().Log(Logging.Level.Error, e.Message, e.StackTrace);
				}
			});
		}

		private void HandleTap(object name, bool sendCommand = true)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
                // Update UI
                var nameString = name.ToString();
                foreach (Frame frame in Frames)
				{
					// Tabs are matched by label text, so duplicate names are all focused;
					// RaiseChild lifts the focused frame above the tray and the other tabs.
					if ( (frame.Content as Label).Text == nameString )
                    {
                        frame.Style = (Style)Application.Current.Resources["TabHeaderFocused"];
                        frame.Content.Style = (Style)Application.Current.Resources["TabHeaderTextFocused"];

                        (Content as Grid)?.RaiseChild(frame);
                    }
                    else
                    {
                        frame.Style = (Style)Application.Current.Resources["TabHeader"];
                        frame.Content.Style = (Style)Application.Current.Resources["TabHeaderText"];
                    }
				}

				// The command gets the name as a string, and taps before any Command is bound only
				// change the styling.
				if (sendCommand && Command != null)
				    Command.Execute(nameString);
			});
		}
    }
}
