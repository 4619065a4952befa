/*
 * Lazily created single instance that converts between dp and pixels using the display density of
 * the resources given to Init.
 */
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;

namespace Torlelia.Dorlavan.Droid
{
    public class ScaleHelper
    {
        private Resources res;

        private static ScaleHelper _instance;
        private ScaleHelper()
        {
        }

        public static ScaleHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ScaleHelper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Must be called before DpToPx or PxToDp, which read res.
        /// </summary>
        public void Init(Resources res)
        {
            this.res = res;
        }

        public int DpToPx(int dp)
        {
            // Truncates, so at density 1.5, 5 dp gives 7 px.
            return ((int)(dp * res.DisplayMetrics.Density));
        }

        public int PxToDp(int px)
        {
            // At density 1.5, 10 px gives 6 dp.
            return ((int)(px / res.DisplayMetrics.Density));
        }
    }
}
