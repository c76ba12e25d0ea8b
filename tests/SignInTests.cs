/*
 * Checks that the administrator's sign-in is recognised through the admin and mobile types, and
 * that a wrong password or a missing check code is refused.
 */
using Xunit;

namespace Nature.Tests;

[Collection("site")]
public class SignInTests(Site site)
{
    [Fact]
    public async Task AdministratorSignsInAndIsRecognised()
    {
        var browser = await site.Admin();
        var me = await browser.Post("CommonCmp/Data/User.aspx", ("action", "getLoginUserInfo"));
        Assert.Contains("\"userName\":\"vendoradmin\"", me);
        Assert.Contains("\"success\":true", await site.NewClient().CheckLogin(("type", "mobile"),
            ("userName", "vendoradmin"), ("passWord", "admin123")));
    }

    [Fact]
    public async Task WrongPasswordIsRefused()
    {
        var browser = site.NewClient();
        var answer = await browser.CheckLogin(("type", "admin"),
            ("userName", "vendoradmin"), ("passWord", "wrong"));
        Assert.Contains("\"success\":false,\"errCode\":1", answer);
        // A refused sign-in leaves no signed-in user in the session, so the info call answers
        // empty text.
        Assert.Equal("", (await browser.Post("CommonCmp/Data/User.aspx", ("action", "getLoginUserInfo"))).Trim());
        // The right password without the session's check code is refused too.
        Assert.Contains("\"success\":false,\"errCode\":1", await site.NewClient().Post("CommonCmp/Data/User.aspx", ("action", "CheckLogin"),
            ("type", "admin"), ("userName", "vendoradmin"), ("passWord", "admin123")));
    }
}
