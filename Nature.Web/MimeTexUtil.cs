using System.Web;

/// <summary>
/// 公式图片生成（mimetex），图片存于站点的 Temp 目录
/// </summary>
public class MimeTexUtil
{
    private HttpContext context;

    public MimeTexUtil(HttpContext context)
    {
        this.context = context;
    }

    /// <summary>
    /// 生成公式的 gif，url 为它的本地完整路径
    /// </summary>
    public void GetEquation(string equation, out string url)
    {
        url = ShowEq.CreateGifReturnName(equation, context.Server.MapPath("~"));
    }
}
