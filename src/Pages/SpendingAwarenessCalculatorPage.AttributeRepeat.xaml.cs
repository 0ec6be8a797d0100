using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.Models.InfoModels;
using BralaVik.PageModels;
using BralaVik.Resources;
using Syncfusion.SfPicker.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DateTime = System.DateTime;

namespace BralaVik.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpendingAwarenessCalculatorPage : BasePage
    {
    }
}
