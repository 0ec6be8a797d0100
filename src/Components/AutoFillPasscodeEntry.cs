/*
 * Declares an Entry subclass that adds no behaviour to the base control.
 */
using Xamarin.Forms;

namespace BralaVik.Components
{
    public class AutoFillPasscodeEntry : Entry
    {
        public AutoFillPasscodeEntry()
        {

        }
    }
}
