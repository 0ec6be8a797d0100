/*
 * Constructs a page derived from JourneyBasePage by loading its XAML-defined layout.
 */
using BralaVik.PageModels;

namespace BralaVik.Pages
{
    public partial class PayByDueDateDeclarationPage : JourneyBasePage
    {
        public PayByDueDateDeclarationPage()
        {
            InitializeComponent();
        }
    }
}
