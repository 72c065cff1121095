/*
 * Drives the service end to end over HTTP through WebApplicationFactory, with one host shared by
 * all tests. Each test works under its own random application id, so comments from other tests
 * never show up in its lists or counts. The helpers send a fixed X-User-Id, require a 200 and
 * parse the JSON reply. Reply counts are polled rather than read once, since they may update after
 * the response that added or removed a reply.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

public class CommentServiceFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// Points the Communication connection string at a fresh temp file, so EnsureCreated starts
    /// this fixture on an empty SQLite database.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.UseSetting("ConnectionStrings:Communication", $"Data Source={Path.GetTempFileName()}");
}

/// <summary>Each job as a user calls it over HTTP; one service (and one Hangfire server) for all.</summary>
public class CommentApiTests : IClassFixture<CommentServiceFactory>
{
    private readonly HttpClient _client;
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own application id; this keeps
    /// exact counts such as totalRecords = 3 valid.
    /// </summary>
    private readonly string _comments = $"/api/{Guid.NewGuid()}/comments";

    public CommentApiTests(CommentServiceFactory factory)
    {
        _client = factory.CreateClient();
        _client.DefaultRequestHeaders.Add("X-User-Id", Guid.NewGuid().ToString());
    }

    private async Task<JsonElement> Send(HttpMethod method, string url, object body = null)
    {
        // A null body sends no content, which is how GET and DELETE go out.
        var response = await _client.SendAsync(new HttpRequestMessage(method, _comments + url) { Content = body == null ? null : JsonContent.Create(body) });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    private Task<JsonElement> Post(object comment) => Send(HttpMethod.Post, "", comment);

    private Task<JsonElement> Get(string url) => Send(HttpMethod.Get, url);

    private static string Id(JsonElement comment) => comment.GetProperty("id").GetString();

    private async Task WaitForReplies(string parentId, int count)
    {
        // Polls up to 100 times with 100 ms gaps, about ten seconds, then asserts once more so a
        // timeout reports the last count seen.
        for (var i = 0; i < 100 && (await Get($"/{parentId}")).GetProperty("tolalReply").GetInt32() != count; i++)
            await Task.Delay(100);
        Assert.Equal(count, (await Get($"/{parentId}")).GetProperty("tolalReply").GetInt32());
    }

    [Fact]
    public async Task PostAndFind()
    {
        var posted = await Post(new { message = "hello" });
        var otherApplication = $"/api/{Guid.NewGuid()}/comments/{Id(posted)}";
        // From another application id the find route answers 200 with JSON null. Repeating the
        // check after the in-app lookup shows that the cached lookup does not leak the comment
        // across applications.
        Assert.Equal("null", await _client.GetStringAsync(otherApplication));
        Assert.Equal("hello", (await Get($"/{Id(posted)}")).GetProperty("message").GetString());
        Assert.Equal("null", await _client.GetStringAsync(otherApplication));
    }

    [Fact]
    public async Task ReplyRunsFromItsParentAndIsCounted()
    {
        var parent = await Post(new { message = "parent" });
        await Post(new { message = "first", parentId = Id(parent) });
        var reply = await Post(new { message = "second", parentId = Id(parent) });
        // The reply's path is its parent's id followed by its own; the first reply is there so the
        // count must reach 2.
        Assert.Equal($"{Id(parent)}/{Id(reply)}", reply.GetProperty("completePath").GetString());
        await WaitForReplies(Id(parent), 2);
    }

    [Fact]
    public async Task EditClearsTheCachedComment()
    {
        var posted = await Post(new { message = "old" });
        Assert.Equal("old", (await Get($"/{Id(posted)}")).GetProperty("message").GetString());
        // Posting with an existing id edits that comment, so the next find must not serve the old
        // message from the cache.
        await Post(new { id = Id(posted), message = "new" });
        Assert.Equal("new", (await Get($"/{Id(posted)}")).GetProperty("message").GetString());
    }

    [Fact]
    public async Task ListFilteredAndPagedAndCount()
    {
        foreach (var (message, status) in new[] { ("a", 1), ("b", 2), ("c", 1), ("d", 3) })
            await Post(new { message, status });
        // Statuses 1 and 3 keep a, c and d; descending by message gives d, c, a; at two per page,
        // page 2 holds only a, while totalRecords still counts all 3.
        var page = await Get("?ListStatus=1&ListStatus=3&Sort=-Message&PageSize=2&CurrentPage=2");
        Assert.Equal(3, page.GetProperty("totalRecords").GetInt32());
        Assert.Equal("a", page.GetProperty("content").EnumerateArray().Single().GetProperty("message").GetString());
        Assert.Equal(2, (await Get("/count?ListStatus=1")).GetInt32());
    }

    [Fact]
    public async Task DeleteRecountsTheParentAndRefusesAnUnknownId()
    {
        var parent = await Post(new { message = "parent" });
        var reply = await Post(new { message = "reply", parentId = Id(parent) });
        await WaitForReplies(Id(parent), 1);
        await Send(HttpMethod.Delete, $"/{Id(reply)}");
        await WaitForReplies(Id(parent), 0);
        // Deleting the same id again reaches the not-found path, which the middleware turns into a
        // 400 carrying the message.
        var response = await _client.DeleteAsync($"{_comments}/{Id(reply)}");
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("CommentNotFound", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task DeleteManyIsAllOrNone()
    {
        var ids = new[] { Id(await Post(new { message = "a" })), Id(await Post(new { message = "b" })) };
        // The appended random id is unknown, so the whole batch is refused, and both real comments
        // must still exist afterwards.
        var response = await _client.PostAsJsonAsync($"{_comments}/delete-many", ids.Append(Guid.NewGuid().ToString()));
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal(2, (await Get("/count")).GetInt32());
        Assert.Equal("a", (await Get($"/{ids[0]}")).GetProperty("message").GetString());
        Assert.True((await Send(HttpMethod.Post, "/delete-many", ids)).GetBoolean());
        Assert.Equal(0, (await Get("/count")).GetInt32());
        Assert.Equal(JsonValueKind.Null, (await Get($"/{ids[0]}")).ValueKind);
    }
}
