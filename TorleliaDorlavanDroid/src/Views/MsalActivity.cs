/*
 * Receives the browser redirect that ends MSAL sign-in. VIEW intents with host auth and one of the
 * two listed schemes are routed to MSAL's browser-tab activity, which hands the result back to the
 * library.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Microsoft.Identity.Client;

namespace Torlelia.Dorlavan.Droid.Views
{
    [Activity]
    [IntentFilter(
        new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
        DataHost = "auth", 
        DataSchemes = new[] {
            "msalYOUR_PROD_CLIENT_ID",
            "msalYOUR_TEST_CLIENT_ID"
        })]
    public class MsalActivity : BrowserTabActivity
    {
    }
}
