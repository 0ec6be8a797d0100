// Stands in for Syncfusion.Buttons.XForms (Syncfusion.XForms.Buttons.SwitchStateChangedEventArgs): the switch event's arguments.
using System;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>Arguments of a switch's state change; the app's handler reads none of them.</summary>
    public class SwitchStateChangedEventArgs : EventArgs
    {
    }
}
