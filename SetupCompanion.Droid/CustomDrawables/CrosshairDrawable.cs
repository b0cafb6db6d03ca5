/*
 * Draws a crosshair: one horizontal and one vertical line through the centre of the bounds,
 * optionally over a wider background line in a second colour. Two Paint objects are built in the
 * constructor and hold the colour, width, alpha and filter. Each setter copies its value into the
 * matching paint and calls InvalidateSelf so the host redraws. Dispose releases the paints and any
 * colour filter.
 */
using Android.Graphics;
using Android.Graphics.Drawables;

namespace SetupCompanion.Droid.CustomDrawables
{
    public class CrosshairDrawable : Drawable
    {
        private int _strokeWidth;
        private int _backgroundStrokeWidth;
        private int _alpha;
        private Paint _strokePaint;
        private Color _strokeColor;
        private Paint _backgroundStrokePaint;
        private Color _backgroundStrokeColor;
        private ColorFilter _colorFilter;
        private bool _drawBackgroundStroke;

        public int StrokeWidth
        {
            get => _strokeWidth;
            set
            {
                _strokeWidth = value;
                _strokePaint.StrokeWidth = _strokeWidth;
                InvalidateSelf();
            }
        }

        /// <summary>
        /// Paint.Color carries its own alpha byte. Setting either colour therefore replaces that
        /// paint's alpha with the new colour's alpha, and SetAlpha has to be called again
        /// afterwards to restore a shared alpha.
        /// </summary>
        public Color StrokeColor
        {
            get => _strokeColor;
            set
            {
                _strokeColor = value;
                _strokePaint.Color = _strokeColor;
                InvalidateSelf();
            }
        }

        public int BackgroundStrokeWidth
        {
            get => _backgroundStrokeWidth;
            set
            {
                _backgroundStrokeWidth = value;
                _backgroundStrokePaint.StrokeWidth = _backgroundStrokeWidth;
                InvalidateSelf();
            }
        }

        public Color BackgroundStrokeColor
        {
            get => _backgroundStrokeColor;
            set
            {
                _backgroundStrokeColor = value;
                _backgroundStrokePaint.Color = _backgroundStrokeColor;
                InvalidateSelf();
            }
        }

        public bool DrawBackgroundStroke
        {
            get => _drawBackgroundStroke;
            set
            {
                _drawBackgroundStroke = value;
                InvalidateSelf();
            }
        }

        /// <summary>
        /// The setter goes through SetAlpha, so both paints change, not just the stored value.
        /// </summary>
        public int Alpha
        {
            get => _alpha;
            set => SetAlpha(value);
        }

        /// <summary>
        /// Each line spans the full bounds. For example, bounds from 0,0 to 100,60 give a horizontal
        /// line at y 30 from x 0 to 100 and a vertical line at x 50 from y 0 to 60. The background pair is
        /// drawn first, so with the default widths of 5 and 3 the front line sits in the middle of
        /// the wider one.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            var centerX = (Bounds.Left + Bounds.Right) / 2f;
            var centerY = (Bounds.Top + Bounds.Bottom) / 2f;

            if (DrawBackgroundStroke)
            {
                canvas.DrawLine(Bounds.Left, centerY, Bounds.Right, centerY, _backgroundStrokePaint);
                canvas.DrawLine(centerX, Bounds.Top, centerX, Bounds.Bottom, _backgroundStrokePaint);
            }

            canvas.DrawLine(Bounds.Left, centerY, Bounds.Right, centerY, _strokePaint);
            canvas.DrawLine(centerX, Bounds.Top, centerX, Bounds.Bottom, _strokePaint);
        }

        public override void SetAlpha(int alpha)
        {
            _alpha = alpha;
            _strokePaint.Alpha = _alpha;
            _backgroundStrokePaint.Alpha = _alpha;
            InvalidateSelf();
        }

        public override void SetColorFilter(ColorFilter cf)
        {
            _colorFilter = cf;
            _strokePaint.SetColorFilter(_colorFilter);
            _backgroundStrokePaint.SetColorFilter(_colorFilter);
            InvalidateSelf();
        }

        /// <summary>
        /// Reported as translucent because only the two lines are painted and the rest of the
        /// bounds is left as it was.
        /// </summary>
        public override int Opacity => (int) Format.Translucent;

        public CrosshairDrawable(Color? strokeColor, Color? backgroundStrokeColor, bool drawBackgroundStroke = false,
            int alpha = 255, int strokeWidth = 3, int backgroundStrokeWidth = 5)
        {
            _drawBackgroundStroke = drawBackgroundStroke;
            _alpha = alpha;
            _strokeColor = strokeColor ?? Color.Black;
            _backgroundStrokeColor = backgroundStrokeColor ?? Color.White;
            // Both colours take the alpha argument as their alpha byte before the paints are
            // built, which overrides any alpha in the colours passed in. Color is a struct, so
            // this changes only the stored copies.
            _strokeColor.A = _backgroundStrokeColor.A = (byte) _alpha;
            _strokePaint = new Paint(PaintFlags.AntiAlias)
            {
                Color = _strokeColor,
                StrokeWidth = _strokeWidth = strokeWidth
            };

            _backgroundStrokePaint = new Paint(PaintFlags.AntiAlias)
            {
                Color = _backgroundStrokeColor,
                StrokeWidth = _backgroundStrokeWidth = backgroundStrokeWidth
            };
        }

        /// <summary>
        /// Only a disposing call releases the paints and the colour filter; the finalizer path
        /// returns right after the base call. The filter is null unless SetColorFilter stored one.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposing)
            {
                return;
            }

            _strokePaint.Dispose();
            _strokePaint = null;
            _backgroundStrokePaint.Dispose();
            _backgroundStrokePaint = null;
            if (_colorFilter == null)
            {
                return;
            }

            _colorFilter.Dispose();
            _colorFilter = null;
        }
    }
}
