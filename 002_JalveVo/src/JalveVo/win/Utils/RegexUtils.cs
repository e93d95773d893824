/*
 * Maps a page URL to a Live value by testing a fixed list of regex patterns in order and taking
 * the first that matches. Each pattern starts with an http or https scheme. The scheme is followed
 * by a run of slashes, word characters, spaces, dots and hyphens, which admits subdomains before
 * the host text. No pattern has a ^ anchor, so a match may start anywhere in the string. Patterns
 * ending in $ must reach the end of the URL. The others accept any trailing text.
 */
using FendaTo.Spider.entity;
using System;
using System.Text.RegularExpressions;

namespace JalveVo.win.Utils
{
    public static class RegexUtils
    {
        /// <summary>
        /// Because of the $, a trailing slash or query string after the path prevents a match.
        /// </summary>
        private const string patternweixin = @"(http|https):([\/\w \.-]*)channels.weixin.qq.com/platform/live/liveBuild$";


        private const string patterneosdouyin = @"(http|https):([\/\w \.-]*)eos.douyin.com/livesite/live/current$";

        /// <summary>
        /// 京东珍选
        /// </summary>
        private const string patternjd = @"(http|https):([\/\w \.-]*)jlive.jd.com/my/room\?id=[0-9]+$";

        /// <summary>
        /// At least one digit must follow the host and slash. Without $, anything may come after
        /// the digits, such as a query string.
        /// </summary>
        private const string patterndouyin = @"(http|https):([\/\w \.-]*)live.douyin.com/[0-9]+";





        /// <summary>
        /// The ? is escaped so it matches a literal question mark. liveId must be followed by at
        /// least one digit.
        /// </summary>
        private const string patterntaobao = @"(http|https):([\/\w \.-]*)liveplatform.taobao.com/restful/index/live/control\?liveId=[0-9]+";





        private const string patternpinduoduo = @"(http|https):([\/\w \.-]*)live.pinduoduo.com/dashboard\?showId=[0-9]+";


        /// <summary>
        /// [\s\S]* matches any characters, including none, so any path under /u/ counts.
        /// </summary>
        private const string patternkuaishou = @"(http|https):([\/\w \.-]*)live.kuaishou.com/u/[\s\S]*";



        /// <summary>
        /// \@ matches a literal @. The handle part may be empty or contain slashes, but the URL
        /// must end in /live.
        /// </summary>
        private const string patterntiktok = @"(http|https):([\/\w \.-]*)tiktok.com/\@[\s\S]*/live$";


        private const string patternalibaba = @"(http|https):([\/\w \.-]*)content.alibaba.com/live/[\s\S]*";




        private const string anchordouyin = @"(http|https):([\/\w \.-]*)anchor.douyin.com/anchor/dashboard$";



        private const string buyin = @"(http|https):([\/\w \.-]*)buyin.jinritemai.com/dashboard/live/control$";



        /// <summary>
        /// The match includes the # fragment, so the string passed in must still carry its
        /// fragment.
        /// </summary>
        private const string vlp = @"(http|https):([\/\w \.-]*)vlp-admin.vip.com/vis/#/room-management/list/livee/[\s\S]*";



        private const string facebook = @"(http|https):([\/\w \.-]*)facebook.com/[\s\S]*/videos/[\s\S]*";


        /// <summary>
        /// Any path under this host matches, including the login page that HandleLoginMeituan tests
        /// for.
        /// </summary>
        private const string meituan = @"(http|https):([\/\w \.-]*)liveplatform.meituan.com/[\s\S]*"; 


        private const string alipay = @"(http|https):([\/\w \.-]*)b.alipay.com/page/live-console/detail/[\s\S]*"; 

        /// <summary>
        /// No slash or path is required after the host, and anything may follow it. This is the
        /// last pattern tested.
        /// </summary>
        private const string shopee = @"(http|https):([\/\w \.-]*)shopee.sg[\s\S]*";







        /// <summary>
        /// 主方法，可以被其他应用调用
        /// </summary>
        /// <param name="webUrl">URL</param>
        /// <returns></returns>
        public static Live DetectWebsite(string webUrl)
        {
            // Stays unknow when no pattern matches or the input is invalid. A null URL
            // throws ArgumentNullException, which the ArgumentException catch also takes.
            Live live = Live.unknow;
            try
            {
                // Later branches are skipped after a match, so an earlier pattern decides any URL
                // that two patterns could both accept. Trace for the douyin pattern: the scheme's
                // "//" is consumed by the character class. The host text, a slash and digits then
                // follow, and a trailing query is accepted.
                if (Regex.IsMatch(webUrl, patternweixin))
                {
                    // 匹配成功
                    Console.WriteLine("匹配成功 weixin");
                    live = Live.weixin;
                }
                else if (Regex.IsMatch(webUrl, patterneosdouyin))
                {
                    // 匹配成功
                    live = Live.eosdouyin;

                    Console.WriteLine("匹配成功 eos douyin");
                }
                else if (Regex.IsMatch(webUrl, patternjd))
                {
                    // 匹配成功
                    live = Live.jd;
                    Console.WriteLine("匹配成功 京东");
                }
                else if (Regex.IsMatch(webUrl, patterndouyin))
                {
                    // 匹配成功
                    live = Live.douyin;
                    Console.WriteLine("匹配成功 douyin");
                }
                else if (Regex.IsMatch(webUrl, patterntaobao))
                {
                    // 匹配成功
                    live = Live.taobao;
                    Console.WriteLine("匹配成功 淘宝");
                }
                else if (Regex.IsMatch(webUrl, patternpinduoduo))
                {
                    // 匹配成功
                    Console.WriteLine("匹配成功 拼多多");
                    live = Live.pinduoduo;
                }
                else if (Regex.IsMatch(webUrl, patternkuaishou))
                {
                    // 匹配成功
                    Console.WriteLine("匹配成功 快手");
                    live = Live.kaishou;
                }
                else if (Regex.IsMatch(webUrl, patterntiktok))
                {
                    // 匹配成功
                    Console.WriteLine("匹配成功 tiktok");
                    live = Live.tiktok;
                }
                else if (Regex.IsMatch(webUrl, patternalibaba))
                {
                    // 匹配成功
                    live = Live.alibabacontent;

                    Console.WriteLine("匹配成功 alibabacontent");
                }

                else if (Regex.IsMatch(webUrl, anchordouyin))
                {
                    // 匹配成功
                    Console.WriteLine("匹配成功 anchordouyin");
                    live = Live.anchordouyin;
                }
                else if (Regex.IsMatch(webUrl, buyin))
                {
                    // 匹配成功
                    Console.WriteLine("匹配成功 baiying");
                    live = Live.buyin;
                }

                else if (Regex.IsMatch(webUrl, vlp))
                {
                    // 匹配成功
                    Console.WriteLine("匹配成功 唯品会");
                    live = Live.vip;
                }



                else if (Regex.IsMatch(webUrl, facebook))
                {
                    // 匹配成功
                    Console.WriteLine("匹配成功 facebook");
                    live = Live.facebook;
                }
                else if (Regex.IsMatch(webUrl, meituan))
                {
                    // 匹配成功
                    Console.WriteLine("匹配成功 meituan");
                    live = Live.meituan;
                }

                else if (Regex.IsMatch(webUrl, alipay))
                {
                    // 匹配成功
                    Console.WriteLine("匹配成功 支付宝直播");
                    live = Live.alipay;
                }

                else if (Regex.IsMatch(webUrl, shopee))
                {
                    // 匹配成功
                    Console.WriteLine("匹配成功 shopee");
                    live = Live.shopee;
                }

            }
            catch (ArgumentException e)
            {
                // 正则表达式无效
                Console.WriteLine("Invalid regex pattern: " + e.Message);
            }

            // Returns unknow when no branch matched or an ArgumentException was caught.
            return live;
        }




    }
}
