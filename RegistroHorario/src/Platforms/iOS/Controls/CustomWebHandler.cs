/*
 * iOS web view handler that builds the WKWebView with a new configuration and copies each cookie
 * in the shared NSHttpCookieStorage into that configuration's website data store, so pages can use
 * cookies the app's native requests stored.
 */
using CoreGraphics;
using Foundation;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Handlers;
using WebKit;
using RegistroHorario.Controls;

namespace RegistroHorario.Platforms.iOS.Controls;

public class CustomWebHandler : WebViewHandler
{
    public CustomWebHandler()
    {
    }

    protected override WKWebView CreatePlatformView()
    {
        var config = new WKWebViewConfiguration();
        WKWebView webview = new WKWebView(CGRect.Empty, config);
        var cookies = NSHttpCookieStorage.SharedStorage.Cookies;
        if(cookies != null)
        {
            cookies.ToList().ForEach(cookie => {
                config.WebsiteDataStore.HttpCookieStore.SetCookie(cookie, null);
            });
        }
        return webview;
    }
}
