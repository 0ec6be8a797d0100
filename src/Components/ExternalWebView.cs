/*
 * Extends WebView with a two-way bindable UrlPath string that defaults to null. Its setter ignores
 * equal values, and otherwise stores the value and raises a change notification named UrlPath.
 */
using Xamarin.Forms;

namespace BralaVik.Components
{
    public class ExternalWebView : WebView
    {
        public static BindableProperty UrlPathProperty =
            BindableProperty.Create( "UrlPath",
                typeof( string ),
                typeof( ExternalWebView ),
                null,
                BindingMode.TwoWay );

        public string UrlPath
        {
            get { return ( string )GetValue( UrlPathProperty ); }
            set {
                if ( UrlPath == value ) { return; }
                base.SetValue( UrlPathProperty, value );
                OnPropertyChanged( "UrlPath" );
            }
        }


        public ExternalWebView()
        {
        }
    }
}
