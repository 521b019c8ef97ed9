using System.Net;
using BellaVan;
using Xunit;

public class HttpTests : SceneTest
{
    [Fact]
    public void HttpGetSendsTheParamsHeaderAndGivesNullOn404()
    {
        string text = HttpRequestController.HttpGet(Server.BaseUrl + "content/101");

        Assert.Contains("Coral reef in 360", text);
        // The server is shared by every test, so FindLast takes the newest matching request.
        ContentApi.ContentApiServer.Request request = Server.Requests.FindLast(r => r.Path == "api/v2/content/101");
        Assert.StartsWith("device=android&platform=cardboard&ifa=00000000-0000-0000-0000-000000000000&model=", request.Params);
        Assert.Contains("&os=", request.Params);
        Assert.Null(HttpRequestController.HttpGet(Server.BaseUrl + "content/404404"));
        // A URL without a scheme also gives null rather than an exception.
        Assert.Null(HttpRequestController.HttpGet("//" + Host + "/missing.xml"));
    }

    [Fact]
    public void HttpPostSendsItsFormBody()
    {
        HttpRequestController.HttpPost(Server.BaseUrl + "im/42", "impressionType=Direct&source=x", false);

        Assert.Equal("impressionType=Direct&source=x", Server.Requests.FindLast(r => r.Path == "api/v2/im/42").Body);
        // Unlike HttpGet, a failed POST surfaces as a WebException.
        Assert.Throws<WebException>(() => HttpRequestController.HttpPost(Server.BaseUrl + "ad/404404", "", false));
    }
}
