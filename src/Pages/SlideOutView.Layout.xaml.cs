/*
 * Builds the slide-out panel in code: login, register and logout buttons around a scrolling
 * account, contact and concessions section, with a busy indicator layered over them in one grid.
 * Every control binds by property name to a new SlideOutViewModel, and styles come from
 * application resources by key.
 */
using BralaVik.Behaviors;
using BralaVik.Components;
using BralaVik.Converters;
using BralaVik.Helpers;
using BralaVik.PageModels;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BralaVik.Pages
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SlideOutView : global::Xamarin.Forms.ContentView
    {
        private SlideOutView ThisPage;

        private void InitializeComponent()
        {
            var viewModel = new SlideOutViewModel();
            var isNotNullOrEmptyStringConverter = new IsNotNullOrEmptyStringConverter();
            var hasValueConverter = new HasValueConverter();
            var dateTimeToDateConverter = new DateTimeToDateConverter();
            var inverseBooleanConverter = new InverseBooleanConverter();
            var selectedItemConverter = new SelectedItemEventArgsToSelectedItemConverter();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("ThisPage", this);
            if (StyleId == null)
            {
                StyleId = "ThisPage";
            }
            ThisPage = this;

            var resources = new ResourceDictionary();
            resources.Add("IsNotNullOrEmptyStringConverter", isNotNullOrEmptyStringConverter);
            resources.Add("HasValueConverter", hasValueConverter);
            resources.Add("DateTimeToDateConverter", dateTimeToDateConverter);
            resources.Add("InverseBooleanConverter", inverseBooleanConverter);
            resources.Add("SelectedItemConverter", selectedItemConverter);
            Resources = resources;
            BindingContext = viewModel;

            var rootGrid = new Grid();
            var mainStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StyleSheetValues.BaseColors.BrandColorGrey50
            };

            var loginButton = new Button { Text = "Log in" };
            loginButton.SetBinding(VisualElement.IsVisibleProperty, "LoginVisible");
            loginButton.SetBinding(Button.CommandProperty, "LoginLogoutCommand");
            mainStack.Children.Add(loginButton);

            var registerButton = new Button { Text = "Register" };
            registerButton.SetBinding(VisualElement.IsVisibleProperty, "RegisterVisible");
            registerButton.SetBinding(Button.CommandProperty, "RegisterCommand");
            mainStack.Children.Add(registerButton);

            var scrollView = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand };
            var pageContent = new StackLayout { Style = GetStyle("StackLayoutPageContent") };
            pageContent.SetBinding(VisualElement.IsVisibleProperty, "IsLoggedIn");

            // Account and property
            var accountFrame = new Frame { Style = GetStyle("FrameListItem") };
            var accountContent = new StackLayout();

            var accountHeader = new StackLayout();
            var accountNumberRow = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 8),
                Orientation = StackOrientation.Horizontal
            };
            accountNumberRow.Children.Add(new Label { Text = "Account ", Style = GetStyle("LabelListItemHeader") });
            var accountNumberLabel = new Label { Style = GetStyle("LabelListItemHeader") };
            accountNumberLabel.SetBinding(Label.TextProperty, "AccountNumber");
            accountNumberRow.Children.Add(accountNumberLabel);
            accountHeader.Children.Add(accountNumberRow);

            var accountNameLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = GetStyle("LabelListItemContent")
            };
            accountNameLabel.SetBinding(Label.TextProperty, "AccountName");
            accountHeader.Children.Add(accountNameLabel);
            accountContent.Children.Add(accountHeader);

            var propertyFrame = new Frame
            {
                Margin = new Thickness(0, 10, 0, 10),
                Style = GetStyle("FrameSubListItem")
            };
            var propertyRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            var selectPropertyTap = new TapGestureRecognizer();
            selectPropertyTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectPropertyCommand");
            propertyRow.GestureRecognizers.Add(selectPropertyTap);

            var propertyDetails = new StackLayout();
            var locationLabel = new Label { Style = GetStyle("LabelListItemContent") };
            locationLabel.SetBinding(Label.TextProperty, "Location");
            propertyDetails.Children.Add(locationLabel);

            var propertyInfoLabel = new Label { Style = GetStyle("LabelListItemContent") };
            propertyInfoLabel.SetBinding(Label.TextProperty, "PropertyInfoString");
            propertyDetails.Children.Add(propertyInfoLabel);

            var finalDateLabel = new Label { Style = GetStyle("LabelListItemContent") };
            finalDateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("FinalDate", converter: hasValueConverter));
            finalDateLabel.SetBinding(Label.TextProperty, new Binding("FinalDate", converter: dateTimeToDateConverter, stringFormat: "Finalised on {0}"));
            propertyDetails.Children.Add(finalDateLabel);
            propertyRow.Children.Add(propertyDetails);

            var swapPropertyIcon = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = StyleSheetValues.FontIcons.Swap,
                Style = GetStyle("FontAwesomeClickIcon")
            };
            swapPropertyIcon.SetBinding(VisualElement.IsVisibleProperty, "HasMultipleProperties");
            propertyRow.Children.Add(swapPropertyIcon);
            propertyFrame.Content = propertyRow;
            accountContent.Children.Add(propertyFrame);

            var billingParagraph = new StackLayout { Style = GetStyle("StackLayoutFormParagraph") };
            billingParagraph.SetBinding(VisualElement.IsVisibleProperty, "ShowDeliveryChannel");
            var billingChannelLabel = new Label { Style = GetStyle("LabelListItemHeader") };
            billingChannelLabel.SetBinding(Label.TextProperty, new Binding("CurrentBillingChannelType", stringFormat: "Billing by {0}"));
            billingParagraph.Children.Add(billingChannelLabel);
            var billingAddressLabel = new Label { Style = GetStyle("LabelListItemContent") };
            billingAddressLabel.SetBinding(Label.TextProperty, "CurrentBillingAddress");
            billingParagraph.Children.Add(billingAddressLabel);
            accountContent.Children.Add(billingParagraph);

            accountFrame.Content = accountContent;
            pageContent.Children.Add(accountFrame);

            // Registered contact details
            var contactFrame = new Frame { Style = GetStyle("FrameListItem") };
            var contactContent = new StackLayout();
            contactContent.Children.Add(new Label
            {
                Margin = new Thickness(0, 0, 0, 10),
                Text = "Registered",
                Style = GetStyle("LabelListItemHeader")
            });

            var contactList = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand };
            contactList.Children.Add(CreateContactParagraph("Email address", "Email", isNotNullOrEmptyStringConverter));
            contactList.Children.Add(CreateContactParagraph("Home phone number", "HomePhone", isNotNullOrEmptyStringConverter));
            contactList.Children.Add(CreateContactParagraph("Mobile phone number", "MobilePhone", isNotNullOrEmptyStringConverter));
            contactList.Children.Add(CreateContactParagraph("Work phone number", "WorkPhone", isNotNullOrEmptyStringConverter));
            contactContent.Children.Add(contactList);
            contactFrame.Content = contactContent;
            pageContent.Children.Add(contactFrame);

            var feedbackLink = new LinkToFeedbackView();
            feedbackLink.SetValue(LinkToFeedbackView.ContentTextProperty, "Contact details not correct?");
            feedbackLink.SetBinding(LinkToFeedbackView.CommandProperty, "FeedbackContactsNotCorrectCommand");
            pageContent.Children.Add(feedbackLink);

            // Concessions
            var concessionsFrame = new Frame { Style = GetStyle("FrameListItem") };
            concessionsFrame.SetBinding(VisualElement.IsVisibleProperty, "IsConcessionFeatureEnabled");
            var concessionsContent = new StackLayout();

            var concessionsHeaderRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            var concessionsTitle = new StackLayout();
            concessionsTitle.Children.Add(new Label { Text = "Concessions", Style = GetStyle("LabelListItemHeader") });
            var primaryLocationLabel = new Label { Style = GetStyle("LabelListItemContent") };
            primaryLocationLabel.SetBinding(Label.TextProperty, "PrimaryLocation");
            concessionsTitle.Children.Add(primaryLocationLabel);
            concessionsHeaderRow.Children.Add(concessionsTitle);

            var addConcessionButton = new StackLayout { HorizontalOptions = LayoutOptions.End };
            addConcessionButton.SetBinding(VisualElement.IsVisibleProperty, "ShowAddConcession");
            var addConcessionTap = new TapGestureRecognizer();
            addConcessionTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddConcessionCommand");
            addConcessionButton.GestureRecognizers.Add(addConcessionTap);
            addConcessionButton.Children.Add(new Label
            {
                Text = StyleSheetValues.FontIcons.Plus,
                Style = GetStyle("FontAwesomeClickIcon")
            });
            concessionsHeaderRow.Children.Add(addConcessionButton);
            concessionsContent.Children.Add(concessionsHeaderRow);

            var concessionsList = new ListView(ListViewCachingStrategy.RetainElement)
            {
                HeightRequest = 400d,
                IsGroupingEnabled = true
            };
            concessionsList.SetBinding(VisualElement.IsVisibleProperty, "HasConcessions");
            concessionsList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Concessions");

            var removeConcessionBehavior = new EventToCommandBehavior();
            removeConcessionBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemSelected");
            removeConcessionBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "RemoveConcessionCommand");
            removeConcessionBehavior.Converter = selectedItemConverter;
            concessionsList.Behaviors.Add(removeConcessionBehavior);

            concessionsList.GroupHeaderTemplate = CreateConcessionCardTemplate();
            concessionsList.ItemTemplate = CreateDiscountTemplate();

            concessionsContent.Children.Add(concessionsList);
            concessionsFrame.Content = concessionsContent;
            pageContent.Children.Add(concessionsFrame);

            scrollView.Content = pageContent;
            mainStack.Children.Add(scrollView);

            var logoutButton = new Button { Text = "Log out" };
            logoutButton.SetBinding(VisualElement.IsVisibleProperty, "IsLoggedIn");
            logoutButton.SetBinding(Button.CommandProperty, "LoginLogoutCommand");
            mainStack.Children.Add(logoutButton);

            rootGrid.Children.Add(mainStack);
            rootGrid.Children.Add(new SfBusyIndicator());
            Content = rootGrid;
        }

        /// <summary>
        /// Shows or hides the header and value together, using the converter on the same path that
        /// fills the value label.
        /// </summary>
        private static StackLayout CreateContactParagraph(string header, string path, IValueConverter isNotNullOrEmptyStringConverter)
        {
            var paragraph = new StackLayout { Style = GetStyle("StackLayoutFormParagraph") };
            paragraph.SetBinding(VisualElement.IsVisibleProperty, new Binding(path, converter: isNotNullOrEmptyStringConverter));
            paragraph.Children.Add(new Label { Text = header, Style = GetStyle("LabelListItemHeader") });
            var content = new Label { Style = GetStyle("LabelListItemContent") };
            content.SetBinding(Label.TextProperty, path);
            paragraph.Children.Add(content);
            return paragraph;
        }

        private static Style GetStyle(string key)
        {
            // A missing key or a non-Style entry throws here while the tree is being built.
            return (Style)Application.Current.Resources[key];
        }
    }
}
