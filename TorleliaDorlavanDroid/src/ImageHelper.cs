/*
 * Returns a new ARGB bitmap holding the source with its corners rounded to a radius of pixels: an
 * opaque rounded rectangle is drawn on a cleared canvas, then the source is drawn over it with
 * SrcIn.
 */
using Android.Graphics;

namespace Torlelia.Dorlavan.Droid
{
    public class ImageHelper
    {
        public static Bitmap GetRoundedCornerBitmap(Bitmap bitmap, int pixels)
        {

            Bitmap result = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(result);

            // Only the alpha of this colour matters; SrcIn replaces it with the source pixels.
            Color color = Color.DodgerBlue;
            Paint paint = new Paint();
            Rect rect = new Rect(0, 0, bitmap.Width, bitmap.Height);
            RectF rectF = new RectF(rect);
            float roundPx = pixels;

            paint.AntiAlias = true;
            canvas.DrawARGB(0, 0, 0, 0);

            paint.Color = color;
            canvas.DrawRoundRect(rectF, roundPx, roundPx, paint);

            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
            canvas.DrawBitmap(bitmap, rect, rect, paint);

            return result;
        }
    }
}
