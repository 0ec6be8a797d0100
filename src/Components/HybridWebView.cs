/*
 * Extends WebView with bindable Uri, Html, Javascript and Scrollable values, plus hooks for
 * two-way traffic with page script. Incoming data reaches a single registered callback through
 * InvokeAction. Outgoing script goes through EvaluateJavascript, which forwards to a replaceable
 * delegate field, and OnJavascriptReady raises JavascriptReady. Cleanup drops both the callback
 * and the delegate, after which incoming data is ignored and evaluation returns null.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BralaVik.Components
{
    public class EvaluateEventArgs
    {
        public string Code;
    }


    public class HybridWebView : WebView
    {
        public delegate void JavascriptReadyEventHandler();
        public event JavascriptReadyEventHandler JavascriptReady;

        /// <summary>
        /// A plain field-backed flag that mirrors Scrollable only when Scrollable's setter runs. A
        /// binding that sets ScrollableProperty directly skips that setter, and setting this
        /// property does not change Scrollable.
        /// </summary>
        bool isScrollable = false;
        public bool IsScrollable
        {
            get { return isScrollable; }
            set {
                if ( isScrollable == value ) {
                    return; }
                isScrollable = value; 
                OnPropertyChanged( "IsScrollable" );
            }
        }


        /// <summary>
        /// Each of the four bindable properties defaults to null or false and binds two-way, and
        /// each setter returns early on an equal value.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof( string ),
            declaringType: typeof( HybridWebView ),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay );

        public string Uri
        {
            get { return (string)GetValue( UriProperty ); }
            set {
                if( Uri == value )
                {
                    return;
                }
                SetValue( UriProperty, value );
                OnPropertyChanged( "Uri" );
            }
        }


        public static readonly BindableProperty JavascriptProperty = BindableProperty.Create(
            propertyName: "Javascript",
            returnType: typeof( string ),
            declaringType: typeof( HybridWebView ),
            defaultValue: default( string ),
            defaultBindingMode: BindingMode.TwoWay );

        public string Javascript
        {
            get { return (string)GetValue( JavascriptProperty ); }
            set {
                if ( Javascript == value ) {
                    return;
                }
                SetValue( JavascriptProperty, value );
                OnPropertyChanged( "Javascript" );
            }
        }


        public static readonly BindableProperty HtmlProperty = BindableProperty.Create(
            propertyName: "Html",
            returnType: typeof( string ),
            declaringType: typeof( HybridWebView ),
            defaultValue: default( string ),
            defaultBindingMode: BindingMode.TwoWay );

        public string Html
        {
            get { return (string)GetValue( HtmlProperty ); }
            set {
                if( Html == value )
                {
                    return;
                }
                SetValue( HtmlProperty, value );
                OnPropertyChanged( "Html" );
            }
        }


        public static readonly BindableProperty ScrollableProperty = BindableProperty.Create(
            propertyName: "Scrollable",
            returnType: typeof( bool ),
            declaringType: typeof( HybridWebView ),
            defaultValue: default( bool ),
            defaultBindingMode: BindingMode.TwoWay );

        public bool Scrollable
        {
            get { return (bool)GetValue( ScrollableProperty ); }
            set {
                if( Scrollable == value )
                {
                    return;
                }
                // The mirror is updated before SetValue, so it already holds the new value when
                // the bindable change is raised.
                IsScrollable = value;
                SetValue( ScrollableProperty, value );
                OnPropertyChanged( "Scrollable" );
            }
        }

        Action<string> action;

        /// <summary>
        /// Holds a single callback: a later call replaces the earlier one, and passing null
        /// disables InvokeAction.
        /// </summary>
        public void RegisterAction( Action<string> callback )
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
            EvaluateJavascriptFunction = null;
        }

        /// <summary>
        /// Does nothing when no callback is registered or data is null; an empty string is still
        /// delivered.
        /// </summary>
        public void InvokeAction( string data )
        {
            if ( action == null || data == null ) {
                return;
            }
            action( data );
        }

        public Func<string, Task<string>> EvaluateJavascriptFunction;

        /// <summary>
        /// Awaits the delegate's task and returns its string. With no delegate set it returns null
        /// instead of throwing, so callers must handle null.
        /// </summary>
        public async Task<string> EvaluateJavascript( string aScript ) {


            if ( EvaluateJavascriptFunction == null ) {
                return null;
            }


            return await EvaluateJavascriptFunction( aScript );
        }

        /// <summary>
        /// With no subscribers, the null-conditional call makes this a no-op.
        /// </summary>
        public void OnJavascriptReady() => JavascriptReady?.Invoke();
    }
}
