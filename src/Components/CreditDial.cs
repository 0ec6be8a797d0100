/*
 * Draws a balance gauge: an upper arc with tick marks, a hub and a needle whose angle comes from
 * Balance between MinBalance and MaxBalance. All geometry lives in a logical space of DrawWidth by
 * DrawHeight units. OnPaintSurface fits that space to the canvas by aspect ratio, then centres and
 * scales it before drawing. DialValue turns the balance into a fraction of the sweep and DialPoint
 * turns a fraction and a radius into a point, so the ticks and the needle share one angle
 * convention. Setters pass CreditDialProperties arguments to a local handler that redraws only for
 * Balance and MaxBalance, and painting errors are logged, not thrown.
 */
using System;
using System.ComponentModel;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using Xamarin.Forms;

using BralaVik.Helpers;

namespace BralaVik.Components
{
    public class CreditDial : SKCanvasView
    {
        float drawWidth = 220;
        float drawHeight = 120;


        /// <summary>
        /// The point where the sweep starts on the arc; with the defaults, DialPoint(0, 100) gives
        /// (110 - 86.6, 110 - 50) = (23.4, 60).
        /// </summary>
        public SKPoint DialZeroPoint
        {
            get { return DialPoint(0, DialRadius); }
        }


        /// <summary>
        /// Angles are in degrees as DialPoint reads them: 0 points horizontally left of the centre,
        /// 90 straight up and 180 right. The defaults sweep from 30 to 150, which is symmetric
        /// about the top because 30 + 120 + 30 = 180, and the band from 0 to 30 holds negative
        /// balances. These are plain fields, so changing them does not trigger a redraw.
        /// </summary>
        public float DialZeroAngle = 30;
        public float DialFullSweep = 120;

        // Pen Widths
        public float MajorMarkWeight = 5.0f;
        public float MinorMarkWeight = 2.0f;

        // Marking lengths
        public float HalfMarkLength = 20.0f;
        public float QuarterMarkLength = 15.0f;
        public float EighthMarkLength = 10.0f;

        // Mark font size
        public float MarkFontSize = 5.0f;

        // Needle pen width
        public float NeedleWeight = 2.0f;


        /// <summary>
        /// Subscribing to the object's own PropertyChanged lets values set through bindings reach
        /// the redraw handler, because bindings call SetValue without passing through the property
        /// setters.
        /// </summary>
        public CreditDial()
        {
            this.PropertyChanged += OnPropertyChanged;
        }


        public static float Radians( float aDegrees )
        {
            return (float)((aDegrees * Math.PI) / 180.0 );
        }


        public float DrawWidth
        {
            get { return drawWidth; }
            set {
                if ( drawWidth == value ) { return; }
                drawWidth = value;
                // These two-argument calls resolve to the private handler below rather than
                // raising PropertyChanged, and none of these names is in its switch, so they
                // neither notify listeners nor redraw.
                OnPropertyChanged( this, CreditDialProperties.DialCentreX);
                OnPropertyChanged( this, CreditDialProperties.DialCentre );
                OnPropertyChanged( this, CreditDialProperties.DialRect );
                OnPropertyChanged( this, CreditDialProperties.DialZeroPoint);

                OnPropertyChanged( this, CreditDialProperties.DrawWidth );
            }
        }


        /// <summary>
        /// The dial's centre Y and radius are constants, so DrawHeight only changes the aspect
        /// ratio that CalcDrawingSize fits, not the dial geometry.
        /// </summary>
        public float DrawHeight
        {
            get { return drawHeight; }
            set {
                if ( drawHeight == value ) { return; }
                drawHeight = value;
                OnPropertyChanged( this, CreditDialProperties.DrawHeight );
            }
        }


        public float DialCentreX
        {
            get { return DrawWidth / 2.0f; }
        }


        public float DialCentreY
        {
            get { return 110f; }
        }


        public SKPoint DialCentre
        {
            get { return new SKPoint( DialCentreX, DialCentreY ); }
        }


        public float DialRadius
        {
            get { return 100f; }
        }


        /// <summary>
        /// The square that bounds the full circle, used as the oval for both arcs; the defaults
        /// give (10, 10) to (210, 210), and only the upper part lies inside the 120-unit height.
        /// </summary>
        public SKRect DialRect
        {
            get {
                float Left = DialCentreX - DialRadius;
                float Right = DialCentreX + DialRadius;
                float Top = DialCentreY - DialRadius;
                float Bottom = DialCentreY + DialRadius;
                SKRect r = new SKRect(
                    Left,
                    Top,
                    Right,
                    Bottom );

                return r;
            }
        }


        // FONTFAMILY -------------

        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create( "FontFamily",
                typeof( string ),
                typeof( CreditDial ),
                "Arial",
                BindingMode.TwoWay );

        public string FontFamily
        {
            get { return ( string )GetValue( FontFamilyProperty ); }
            set {
                if ( FontFamily == value ) { return; }
                SetValue( FontFamilyProperty, value );
                OnPropertyChanged( this, CreditDialProperties.FontFamily );
            }
        }


        // BALANCE -------------

        public static readonly BindableProperty BalanceProperty =
            BindableProperty.Create( "Balance",
                typeof( double ),
                typeof( CreditDial ),
                0.0,
                BindingMode.TwoWay );

        public double Balance
        {
            get { return ( double )GetValue( BalanceProperty ); }
            set {
                if ( Balance == value ) { return; }
                SetValue( BalanceProperty, value );
                // SetValue already raises PropertyChanged with the name Balance, which reaches the
                // handler through the constructor subscription. The explicit Balance call runs the
                // handler a second time, and the DialValue call matches no case.
                OnPropertyChanged( this, CreditDialProperties.DialValue );
                OnPropertyChanged( this, CreditDialProperties.Balance );
            }
        }


        // MAXBALANCE -------------

        public static readonly BindableProperty MaxBalanceProperty =
            BindableProperty.Create( "MaxBalance",
                typeof( double ),
                typeof( CreditDial ),
                (double)100,
                BindingMode.TwoWay );

        public double MaxBalance
        {
            get { return ( double )GetValue( MaxBalanceProperty ); }
            set {
                if ( MaxBalance == value ) { return; }
                SetValue( MaxBalanceProperty, value );
                OnPropertyChanged( this, CreditDialProperties.DialValue );
                OnPropertyChanged( this, CreditDialProperties.MaxBalance );
            }
        }


        // MINBALANCE -------------

        public static readonly BindableProperty MinBalanceProperty =
            BindableProperty.Create( "MinBalance",
                typeof( double ),
                typeof( CreditDial ),
                (double)(-100),
                BindingMode.TwoWay );

        /// <summary>
        /// The balance at which the needle lies horizontal on the left. Changes to it match no case
        /// in the handler, so a repaint needs something else to invalidate the surface.
        /// </summary>
        public double MinBalance
        {
            get { return ( double )GetValue( MinBalanceProperty ); }
            set {
                if ( MinBalance == value ) { return; }
                SetValue( MinBalanceProperty, value );
                OnPropertyChanged( this, CreditDialProperties.DialValue );
                OnPropertyChanged( this, CreditDialProperties.MinBalance );
            }
        }


        // DIALVALUE -------------

        public double DialValue
        {
            // Maps Balance to a sweep fraction. Negative balances give values from
            // -DialZeroAngle/DialFullSweep up to 0, which DialPoint places in the band before the
            // sweep start, and other balances give 0 to 1. With the defaults, Balance -50 gives
            // -(-50)/(-100) * (30/120) = -0.125, while -100 or lower gives -0.25, the horizontal
            // left point.
            get {
                if ( Balance < 0 &&  MinBalance < 0 ) {
                    // the MinBalance should be < 0
                    double lMinBalance = Math.Min( MinBalance, 0);
                    float lAngle = (DialZeroAngle - 0) / DialFullSweep;
                    double lMulFactor = -Balance / lMinBalance;
                    if ( Balance <= MinBalance ) {
                        return -lAngle;
                    }
                    return lMulFactor * lAngle;
                }

                // Balances at or above MaxBalance pin the value at 1.0, and so does NaN, because
                // every comparison with NaN is false. Below that, Balance / MaxBalance is clamped
                // at 0, so with a positive MaxBalance a negative balance and a non-negative
                // MinBalance show 0; Balance 50 of 100 gives 0.5, straight up.
                if ( !( Balance < MaxBalance ) ) {
                    return 1.0;
                }

                // The max range is Zero to MaxBalance (+ve)
                return Math.Max( 0, (Balance / MaxBalance) );
            }
        }


        /// <summary>
        /// Both the PropertyChanged event and the setters' direct calls land here, so the case
        /// strings must match the property names exactly.
        /// </summary>
        void OnPropertyChanged( object sender, PropertyChangedEventArgs propertyChangedEventArgs )
        {
            switch ( propertyChangedEventArgs.PropertyName ) {
                case "Balance" :
                case "MaxBalance" : {
                    InvalidateSurface();
                    break;
                }
            }
        }


        /// <summary>
        /// Subtracting the cosine puts 0 degrees left of the centre, and subtracting the sine moves
        /// positive angles upward because screen y grows downward. With the defaults, value 0.5
        /// gives 30 + 60 = 90 degrees and the point (110, 110 - radius).
        /// </summary>
        public SKPoint DialPoint( float aDialValue, float aRadius )
        {
            // Convert the plot position to an angle from 0.0 (Full left ) to 1.0 (full right)
            float lAngle = DialZeroAngle + ( aDialValue * DialFullSweep );

            return new SKPoint(
                (float)(DialCentreX - aRadius * Math.Cos( Radians( lAngle ) )),
                (float)(DialCentreY - aRadius * Math.Sin( Radians( lAngle ) )));
        }


        /// <summary>
        /// Fits the drawing's aspect ratio inside the canvas: a relatively wider drawing takes the
        /// full canvas width, otherwise it takes the full height. A 1000 by 300 canvas (ratio 3.33)
        /// with the 220 by 120 drawing (ratio 1.83) gives 550 by 300, and a 440 by 600 canvas gives
        /// 440 by 240.
        /// </summary>
        SKSize CalcDrawingSize( SKSize aCanvas, SKSize aDrawing )
        {
            float lCanvas = aCanvas.Width / aCanvas.Height;
            float lDrawing = aDrawing.Width / aDrawing.Height;

            if ( lDrawing > lCanvas ) {
                return new SKSize( aCanvas.Width, aCanvas.Width / lDrawing );
            }
            return new SKSize( aCanvas.Height * lDrawing, aCanvas.Height );
        }


        /// <summary>
        /// Centres the subject in the available area: 550 by 300 inside 1000 by 300 gives left 225,
        /// top 0.
        /// </summary>
        SKRect CalcCentreRect( SKSize aAvailable, SKSize aSubject )
        {
            float lLeft = (aAvailable.Width - aSubject.Width) / 2;
            float lTop = (aAvailable.Height - aSubject.Height) / 2;

            return new SKRect( lLeft, lTop, lLeft + aSubject.Width, lTop + aSubject.Height );
        }


        protected override void OnPaintSurface( SKPaintSurfaceEventArgs args )
        {
            try {
                var info = args.Info;
                var surface = args.Surface;
                var canvas = surface.Canvas;

                canvas.Clear();

                // work out the drawing size
                SKSize lDrawingSize = CalcDrawingSize( CanvasSize, new SKSize( DrawWidth, DrawHeight ) );

                // Work out where the drawing needs to be copied to
                SKRect lDestRect = CalcCentreRect( CanvasSize, lDrawingSize );

                // Scale the drawing independent of the display resolution.
                float lScale = lDestRect.Width / DrawWidth;

                // Scale is applied before Translate, so the translation is in drawing units and
                // the pixel offset is divided by the scale. In the 1000 by 300 example the scale
                // is 550 / 220 = 2.5 and the 225-pixel offset becomes 90.
                canvas.Scale( lScale );
                canvas.Translate( lDestRect.Left / lScale, lDestRect.Top / lScale );

                //
                //  main 0-100! charge dial
                //

                // This is the PEN we will use to draw the dial and markings
                var PEN = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = MajorMarkWeight,
                    Color = Balance >= 0 ? SKColor.Parse("#053057") : SKColors.Red,
                    IsAntialias = true,
                };

                // We use this style to print the digits on...
                var DIGIT = PEN.Clone();
                DIGIT.Typeface = SKTypeface.FromFamilyName( FontFamily );
                DIGIT.TextAlign = SKTextAlign.Left;
                DIGIT.TextSize = MarkFontSize;
                DIGIT.FakeBoldText = false;
                DIGIT.Style = SKPaintStyle.Fill;

                // draw the perimeter arc, this associates with the high balance value. We always draw this
                using ( var path = new SKPath() ) {
                    // Skia measures arc angles clockwise from the positive x axis, so a start of
                    // DialZeroAngle - 180 = -150 matches DialPoint(0), and a 120-degree sweep ends
                    // at DialPoint(1).
                    path.AddArc( DialRect, DialZeroAngle - 180, DialFullSweep );
                    canvas.DrawPath( path, PEN );
                }

                // If balance is negative, draw the negative arc in red.
                if ( Balance < 0 ) {
                    // The clone keeps the red that PEN already has for a negative balance and adds
                    // a dash of 1 unit on and 0.5 off. The arc from -180 spans the DialZeroAngle
                    // band between the left horizontal and the start of the sweep.
                    var RED = PEN.Clone();
                    RED.PathEffect = SKPathEffect.CreateDash( new[] { 1.0f, 0.5f }, 1 );

                    using ( var path = new SKPath() ) {
                        path.AddArc( DialRect, -180, DialZeroAngle );
                        canvas.DrawPath( path, RED );
                    }

                    // Draw the fg most marker which has a different orientation
                    canvas.DrawLine(
                        new SKPoint( DialCentreX - DialRadius - MajorMarkWeight / 2, DialCentreY ),
                        new SKPoint( DialCentreX - DialRadius + HalfMarkLength, DialCentreY ),
                        PEN );
                }

                // Draw the main markers at 0%, 50% and 100% HB
                canvas.DrawLine(
                    DialPoint( 0, DialRadius + MajorMarkWeight / 2 ),
                    DialPoint( 0, DialRadius - HalfMarkLength ),
                    PEN );

                // Major marks start half a stroke width beyond the radius, so they reach the outer
                // edge of the arc's centred stroke, and run HalfMarkLength inward; 0.5 is the top
                // of the dial.
                canvas.DrawLine(
                    DialPoint( 0.5f, DialRadius + MajorMarkWeight / 2 ),
                    DialPoint( 0.5f, DialRadius - HalfMarkLength ),
                    PEN );

                canvas.DrawLine(
                    DialPoint( 1, DialRadius + MajorMarkWeight / 2 ),
                    DialPoint( 1, DialRadius - HalfMarkLength ),
                    PEN );

                // Make a copy of the PEN so we can modify the stroke width independently
                var MinorPen = PEN.Clone();
                // Minor marks start on the arc's centre line and use the thinner weight. With the
                // default sweep, the eighths 0.125, 0.375, 0.625 and 0.875 fall at 45, 75, 105 and
                // 135 degrees, and the quarters at 60 and 120.
                MinorPen.StrokeWidth = MinorMarkWeight;

                // Draw the /8 markers at eighths
                canvas.DrawLine(
                    DialPoint( 0.125f, DialRadius ),
                    DialPoint( 0.125f, DialRadius - EighthMarkLength ),
                    MinorPen );

                canvas.DrawLine(
                    DialPoint( 0.375f, DialRadius ),
                    DialPoint( 0.375f, DialRadius - EighthMarkLength ),
                    MinorPen );

                canvas.DrawLine(
                    DialPoint( 0.625f, DialRadius ),
                    DialPoint( 0.625f, DialRadius - EighthMarkLength ),
                    MinorPen );

                canvas.DrawLine(
                    DialPoint( 0.875f, DialRadius ),
                    DialPoint( 0.875f, DialRadius - EighthMarkLength ),
                    MinorPen );

                // Draw the /4 markers at quarters
                canvas.DrawLine(
                    DialPoint( 0.25f, DialRadius ),
                    DialPoint( 0.25f, DialRadius - QuarterMarkLength ),
                    MinorPen );

                canvas.DrawLine(
                    DialPoint( 0.75f, DialRadius ),
                    DialPoint( 0.75f, DialRadius - QuarterMarkLength ),
                    MinorPen );


                // draw the hub
                var HUB = PEN.Clone();
                HUB.Style = SKPaintStyle.Fill;

                // The hub radius is fixed at 10, so with centre Y 110 its bottom meets the default
                // drawing height of 120.
                canvas.DrawCircle( DialCentre, 10.0f, HUB );


                // draw the dial needle
                var NEEDLE = PEN.Clone();
                NEEDLE.StrokeWidth = NeedleWeight;

                // The needle uses the same mapping as the ticks and stops 15 units inside the arc;
                // for the lowest negative balances it points horizontally left.
                canvas.DrawLine( DialCentre, DialPoint( ( float )DialValue, DialRadius - 15 ), NEEDLE );


                using ( var path = new SKPath() ) {
                    path.AddPoly( new[]
                    {
                        DialPoint( 1f, DialRadius - 30 ),
                        DialPoint( 1f, DialRadius),
                    },
                        true );
                }
            }
            catch ( Exception exc ) {
                // Any exception while painting is logged at Error level with its message and stack
                // trace, and the method returns normally with whatever was drawn before the
                // failure.
                Logging.GetInstance().Log(
                    Logging.Level.Error,
                    exc.Message,
                    exc.StackTrace );
            }
        }
    }

    /// <summary>
    /// Mirror the properties above. Allows typos to be trapped
    /// </summary>
    public static class CreditDialProperties
    {
        public static readonly PropertyChangedEventArgs DrawWidth = new PropertyChangedEventArgs( "DrawWidth" );
        public static readonly PropertyChangedEventArgs DialCentre = new PropertyChangedEventArgs( "DialCentre" );
        public static readonly PropertyChangedEventArgs DialRect = new PropertyChangedEventArgs( "DialRect" );
        public static readonly PropertyChangedEventArgs DrawHeight = new PropertyChangedEventArgs( "DrawHeight" );
        public static readonly PropertyChangedEventArgs FontFamily = new PropertyChangedEventArgs( "FontFamily" );
        public static readonly PropertyChangedEventArgs DialValue = new PropertyChangedEventArgs( "DialValue" );
        public static readonly PropertyChangedEventArgs Balance = new PropertyChangedEventArgs( "Balance" );
        public static readonly PropertyChangedEventArgs MaxBalance = new PropertyChangedEventArgs( "MaxBalance" );
        public static readonly PropertyChangedEventArgs MinBalance = new PropertyChangedEventArgs( "MinBalance" );
        public static readonly PropertyChangedEventArgs DialCentreX = new PropertyChangedEventArgs( "DialCentreX" );
        public static readonly PropertyChangedEventArgs DialZeroPoint = new PropertyChangedEventArgs( "DialZeroPoint" );
    }
}
