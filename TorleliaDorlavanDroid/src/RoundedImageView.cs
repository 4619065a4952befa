/*
 * Image view that clips its drawing to a rounded rectangle, rebuilt on each draw from the view's
 * current size.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Torlelia.Dorlavan.Droid
{
    [Register("torlelia/dorlavan/droid/RoundedImageView")]
    public class RoundedImageView : ImageView
    {
        private Path path;
        private RectF rect;

        /// <summary>
        /// ScaleHelper.Init must have run before any instance is made, since DpToPx reads the
        /// stored resources.
        /// </summary>
        private float radius = ScaleHelper.Instance.DpToPx(5);

        public RoundedImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            // Every constructor, including the one that wraps an existing Java object, creates the
            // reusable Path.
            Init();
        }

        public RoundedImageView(Context context) : base(context)
        {
            Init();
        }

        public RoundedImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public RoundedImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init();
        }

        public void SetRadius(float radius)
        {
            this.radius = radius;
        }

        private void Init()
        {
            path = new Path();
        }

        protected override void OnDraw(Canvas canvas)
        {
            // The corner radius is half the width, so a square view becomes a circle; a 101 px
            // width gives 50 by integer division.
            radius = this.Width / 2;
            rect = new RectF(0, 0, this.Width, this.Height);
            path.Reset();
            path.AddRoundRect(rect, radius, radius, Path.Direction.Cw);
            canvas.ClipPath(path);
            base.OnDraw(canvas);
        }
    }
}
