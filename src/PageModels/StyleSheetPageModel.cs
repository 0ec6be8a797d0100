/*
 * Page model for the stylesheet page, setting only its navigation name and title.
 */
using BralaVik.RestClient;

namespace BralaVik.PageModels
{
    public class StyleSheetPageModel : BasePageModel
    {
        public StyleSheetPageModel() : base(RestClient.HostApiData.NavPageNames.StyleSheet)
        {
            Title = "Stylesheet";           
        }
    }
}
