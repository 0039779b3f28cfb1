/*
 * Wraps a WPF WebView2 control's NavigationStarting and NavigationCompleted events as observables
 * of their event arguments, attaching a handler per subscription and detaching it on dispose.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Weldeza.WPF.Extensions;

static class WebViewExtensions
{
    public static IObservable<CoreWebView2NavigationCompletedEventArgs> OnNavigationCompleted(this WebView2 webview)
    {
        return Observable
            .FromEventPattern<EventHandler<CoreWebView2NavigationCompletedEventArgs>, CoreWebView2NavigationCompletedEventArgs>(
                handler => webview.NavigationCompleted += handler,
                handler => webview.NavigationCompleted -= handler)
            .Select(ev => ev.EventArgs);
    }
    
    public static IObservable<CoreWebView2NavigationStartingEventArgs> OnNavigationStarting(this WebView2 webview)
    {
        // With no scheduler in the chain, subscribers run inside the event handler, so setting
        // Cancel on the arguments still stops the navigation.
        return Observable
            .FromEventPattern<EventHandler<CoreWebView2NavigationStartingEventArgs>, CoreWebView2NavigationStartingEventArgs>(
                handler => webview.NavigationStarting += handler,
                handler => webview.NavigationStarting -= handler)
            .Select(ev => ev.EventArgs);
    }
}
