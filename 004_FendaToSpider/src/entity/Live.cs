/*
 * Gives each source platform a fixed integer code; init is 0 and so the enum's default value, and
 * unknow is the last code, 19.
 */
namespace FendaTo.Spider.entity
{
    public enum Live
    {
        //抖音、微信、快手、淘宝、拼多多
        init = 0,
        douyin = 1,
        weixin = 2,
        kaishou = 3,
        taobao = 4,
        pinduoduo = 5,
        tiktok = 6,
        baidu = 7,
        jd = 8,
        eosdouyin = 9,
        alibaba = 10,
        anchordouyin = 11,
        buyin = 12,
        vip = 13,
        facebook = 14,
        meituan = 15,
        alipay = 16,
        alibabacontent = 17,
        shopee = 18,
        unknow = 19
    }
}
