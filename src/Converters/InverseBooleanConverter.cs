namespace BralaVik.Converters
{
    /// <summary>
    /// The same negation as NegateBooleanConverter, under the name some pages use.
    /// </summary>
    public class InverseBooleanConverter : NegateBooleanConverter
    {
    }
}
