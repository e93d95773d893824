/*
 * Static helpers that drive pages hosted in a WebView2 control, with no state beyond the shared
 * logger. Some helpers inject fixed JavaScript through ExecuteScriptAsync to click buttons on the
 * page. Others open a DevTools DOM context to query elements, type text and click. The two login
 * checks return true once the page is past its login state: one compares the URL, the other looks
 * for a login form element. The async void methods cannot be awaited, so their callers learn
 * neither when the script finished nor whether it failed.
 */
using Microsoft.Web.WebView2.Core;
using NLog;
using System;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WebView2.DevTools.Dom;

namespace JalveVo.win
{
    public static class DevToolsContext
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs a fixed alert script in the page. Control returns to the caller at the first await.
        /// </summary>
        public  static async void  Handlecpml(CoreWebView2 webView)
        {
            // 在WebView2控件中执行JavaScript命令

            // 获取要执行的JavaScript代码
            string script = "   alert(\"Hello, World!\"); ";



            // 异步执行JavaScript命令
            await webView.ExecuteScriptAsync(script);





        }


        /// <summary>
        /// The close icon is looked up through the wrapper element's shadowRoot, because
        /// document-level querySelector does not reach inside a shadow root. The page console logs
        /// whether the icon was found.
        /// </summary>
        public static async void HandleChanPinMuLu(CoreWebView2 webView)
        {
            // 在WebView2控件中执行JavaScript命令

            // 获取要执行的JavaScript代码
            string script = @"(function() {
            var shadowRoot = document.querySelector('#__qiankun_microapp_wrapper_for_live_interactive_micro_app__').shadowRoot;
    
                           // 获取带有特定类名的元素
            var closeButton = shadowRoot.querySelector('.icon-close');

            // 检查元素是否存在
            if (closeButton) {
                console.log('Close button found:', closeButton);

                closeButton.click();
            } else {
                console.log('Close button not found');
            }

        })();";



            // 异步执行JavaScript命令
            await webView.ExecuteScriptAsync(script);



        }

        /// <summary>
        /// The script clicks only the first element of each class. The first button is skipped when
        /// its text names the coupon-issuing action in any of the three listed wordings. The
        /// dialog-button lookup runs whether or not the first click happened.
        /// </summary>
        public static async void HandleStopALibabaAsync(CoreWebView2 webView)
        {


            logger.Error("调用Ali 关播");

            // 获取要执行的JavaScript代码
            string script = @"(function() {

    var buttons = document.getElementsByClassName('next-btn-primary');

    // 检查是否找到匹配的按钮
    if (buttons.length > 0) {
        // 假设只有一个匹配的按钮，你也可以根据实际情况进行修改
        var button = buttons[0];
        console.log(button.textContent); 

        if(button.textContent.includes('创建优惠券发放')||button.textContent.includes('Click to issue')||button.textContent.includes('建立優惠券發放')){
            
        }else{
             // 触发按钮点击事件
            button.click();
        }
    } else {
        console.log('找不到按钮！');
    }
    var buttons = document.getElementsByClassName('next-dialog-btn');
    if (buttons.length > 0) {  
        var button = buttons[0]; 
        button.click(); 
        console.log('找到按钮！'); 
    } 
    else { 
          console.log('找不到按钮！'); 
    }
}
)();";



            // 异步执行JavaScript命令
            await webView.ExecuteScriptAsync(script);




        }


        /// <summary>
        /// 美团登陆按钮
        /// </summary>
        public static bool HandleLoginMeituan(Uri webViewUri)
        {


            // The URL must equal the login address exactly. Any other URL returns true. A null Uri
            // throws when AbsoluteUri is read.
            if (webViewUri.AbsoluteUri.Equals("https://liveplatform.meituan.com/#/login"))
                return false;

            return true;


        }


        /// <summary>
        /// 阿里登陆按钮
        /// </summary>
        public static async Task<bool> HandleLoginALibabaAsync(CoreWebView2 webView)
        {
            // Any failure, including a DevTools context that cannot be created, is logged and falls
            // through to false, so the login page stays until a check succeeds. The using disposes
            // the context on every path, a thrown one too.
            try
            {

                await using var ctx = await webView.CreateDevToolsContextAsync();


                // A login form wrapper on the page means login is still pending.
                var result = await ctx.QuerySelectorAsync<WebView2.DevTools.Dom.HtmlDivElement>("#login-form-wrapper"); //#login-form-wrapper


                if (result != null)
                {
                    return false;
                }


                return true;

            }
            catch (Exception e)
            {
                logger.Error("HandleLoginALibabaAsync 登陆检查失败:{e}", e.Message);
            }

            // Reached only when the catch has run.
            return false;

        }




        /// <summary>
        /// 发送弹幕
        /// </summary>
        public static async void  sendcommentsMT(string content, CoreWebView2 webView)
        {
            // A failure is logged; the caller gets no sign of a comment that was not sent.
            try
            {




                // The using disposes the context on every path, a thrown one too.
                await using var ctx = await webView.CreateDevToolsContextAsync();

                // Takes the first element with this class. If there is none, the method returns
                // without sending or logging anything.
                var textArea = await ctx.QuerySelectorAsync<WebView2.DevTools.Dom.HtmlTextAreaElement>(".mtd-textarea");

                if (textArea == null)
                {
                    return;
                }


                // The content is entered as key input into the text area.
                await textArea.TypeAsync(content);


                var sendButton = await ctx.QuerySelectorAsync<WebView2.DevTools.Dom.HtmlDivElement>(".send-message");
                // With no send button, Enter is pressed instead; the text area was the element
                // just typed into.
                if (sendButton == null)
                {
                  await  ctx.Keyboard.PressAsync("Enter");
                    return;
                }

              await  sendButton.ClickAsync();


            }
            catch (Exception e)
            {
                logger.Error("sendcommentsMT 发送弹幕失败:{e}", e.Message);
            }




        }




    }
}
