/*
 * Minimal page model that only supplies the Empty page name and its title.
 */
using BralaVik.RestClient.HostApiData;

namespace BralaVik.PageModels
{
    public class EmptyPageModel : BasePageModel
    {
        public EmptyPageModel() : base(NavPageNames.Empty)
        {
            Title = "Empty";
        }
    }
}
