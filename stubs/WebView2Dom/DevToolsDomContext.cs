// Stand-in for WebView2.DevTools.Dom (a DOM library over WebView2's DevTools protocol, not served
// here). It finds and drives page elements by running small scripts through
// CoreWebView2.ExecuteScriptAsync of the real WebView2 package.
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

namespace WebView2.DevTools.Dom
{
    public static class DevToolsContextExtensions
    {
        public static Task<DevToolsDomContext> CreateDevToolsContextAsync(this CoreWebView2 coreWebView2)
        {
            return Task.FromResult(new DevToolsDomContext(coreWebView2));
        }
    }

    public class DevToolsDomContext : IAsyncDisposable
    {
        private readonly CoreWebView2 coreWebView2;

        internal DevToolsDomContext(CoreWebView2 coreWebView2)
        {
            this.coreWebView2 = coreWebView2;
            Keyboard = new Keyboard(coreWebView2);
        }

        public Keyboard Keyboard { get; }

        /// <summary>The first element that the selector finds, or null when the page has none.</summary>
        public async Task<T> QuerySelectorAsync<T>(string selector) where T : HtmlElement, new()
        {
            string found = await coreWebView2.ExecuteScriptAsync($"document.querySelector({JsonSerializer.Serialize(selector)}) !== null");
            return found == "true" ? new T { CoreWebView2 = coreWebView2, Selector = selector } : null;
        }

        public ValueTask DisposeAsync()
        {
            return ValueTask.CompletedTask;
        }
    }

    public class Keyboard
    {
        private readonly CoreWebView2 coreWebView2;

        internal Keyboard(CoreWebView2 coreWebView2)
        {
            this.coreWebView2 = coreWebView2;
        }

        /// <summary>Sends keydown and keyup of the key to the focused element.</summary>
        public Task PressAsync(string key)
        {
            string init = JsonSerializer.Serialize(new { key, bubbles = true });
            return coreWebView2.ExecuteScriptAsync("(function(){var e=document.activeElement||document.body;"
                + $"e.dispatchEvent(new KeyboardEvent('keydown',{init}));e.dispatchEvent(new KeyboardEvent('keyup',{init}));}})()");
        }
    }

    public class HtmlElement
    {
        internal CoreWebView2 CoreWebView2 { get; set; }
        internal string Selector { get; set; }

        /// <summary>Runs a script on the element, which the script names e.</summary>
        internal Task RunAsync(string script)
        {
            return CoreWebView2.ExecuteScriptAsync($"(function(e){{{script}}})(document.querySelector({JsonSerializer.Serialize(Selector)}))");
        }
    }

    public class HtmlDivElement : HtmlElement
    {
        public Task ClickAsync()
        {
            return RunAsync("e.click();");
        }
    }

    public class HtmlTextAreaElement : HtmlElement
    {
        /// <summary>Focuses the text area and adds the text, as typing it would.</summary>
        public Task TypeAsync(string text)
        {
            return RunAsync($"e.focus();e.value+={JsonSerializer.Serialize(text)};e.dispatchEvent(new Event('input',{{bubbles:true}}));");
        }
    }
}
