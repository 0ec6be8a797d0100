using System.ComponentModel;

namespace BralaVik.AppConstants
{
    /// <summary>
    /// Shared change event arguments of the navigation bar, so property names are spelled once.
    /// </summary>
    public static class AEV
    {
        public static readonly PropertyChangedEventArgs Buttons = new PropertyChangedEventArgs("Buttons");
        public static readonly PropertyChangedEventArgs DefaultButton = new PropertyChangedEventArgs("DefaultButton");
        public static readonly PropertyChangedEventArgs Command = new PropertyChangedEventArgs("Command");
    }
}
