/*
 * Tests CommentRepository directly on an in-memory SQLite connection kept open for the life of
 * each test, since that database vanishes once its connection closes. The Save helper fills
 * defaults so each case sets only what it checks: the shared App, a random object and owner,
 * published, and status 1. The List helper reduces a result page to its comma-joined messages.
 */
using GALREVAN.CommentService.PublicApis;
using GALREVAN.Communication.Business;
using GALREVAN.Communication.DB;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Cache;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

public class CommentRepositoryTests : IDisposable
{
    private static readonly Guid App = Guid.NewGuid(), Owner = Guid.NewGuid(), Object1 = Guid.NewGuid();
    private readonly SqliteConnection _connection = new("Data Source=:memory:");
    private readonly CommentRepository _repository;

    public CommentRepositoryTests()
    {
        _connection.Open();
        var db = new CommunicationDbContext(new DbContextOptionsBuilder<CommunicationDbContext>().UseSqlite(_connection).Options);
        db.Database.EnsureCreated();
        // Built with only the context and a cache, so each test exercises the repository's own
        // save and query logic.
        _repository = new CommentRepository(db, new MemoryCacheService());
    }

    public void Dispose() => _connection.Dispose();

    private Task<CommentEntity> Save(string message, Guid? parentId = null, Guid? app = null, Guid? owner = null,
        Guid? objectId = null, string related = "", bool publish = true, int status = 1) =>
        _repository.SaveAsync(app ?? App, new CommentEntity
        {
            Message = message, ParentId = parentId, ObjectId = objectId ?? Guid.NewGuid(), RelatedObjsJson = related, IsPublish = publish, Status = status
        }, owner ?? Guid.NewGuid());

    private async Task<string> List(CommentQueryModel query) =>
        string.Join(",", (await _repository.GetAllAsync(App, query)).Content.Select(x => x.Message));

    [Fact]
    public async Task CompletePathRunsFromTheRoot()
    {
        var root = await Save("root");
        var reply = await Save("reply", root.Id);
        var deep = await Save("deep", reply.Id);
        Assert.Equal($"{root.Id}", root.CompletePath);
        Assert.Equal($"{root.Id}/{reply.Id}", reply.CompletePath);
        Assert.Equal($"{root.Id}/{reply.Id}/{deep.Id}", deep.CompletePath);
    }

    [Fact]
    public async Task EachFilterNarrowsTheListWithinTheApplication()
    {
        // Per the cases below, text search finds "a" through "Apple" in its RelatedObjsJson
        // regardless of case, and the RelatedObjIds filter finds it through "x1".
        var a = await Save("a", objectId: Object1, related: "[\"Apple\",\"x1\"]");
        await Save("b", a.Id, owner: Owner, related: "[\"banana\"]", publish: false, status: 2);
        await Save("c", objectId: Object1, owner: Owner, related: "[\"cherry\"]", status: 3);
        // Same text but under another application, so no case below may return it.
        await Save("apple", app: Guid.NewGuid(), related: "apple");
        var cases = new (CommentQueryModel Query, string Expected)[]
        {
            (new() { }, "a,b,c"),
            (new() { ListTextSearch = ["APPLE"] }, "a"),
            (new() { ListTextSearch = ["apple", "Cherry"] }, "a,c"),
            (new() { ObjectId = Object1 }, "a,c"),
            (new() { ParentId = a.Id }, "b"),
            (new() { RelatedObjIds = "x1" }, "a"),
            (new() { IsPublish = false }, "b"),
            (new() { ListStatus = [1, 3] }, "a,c"),
            (new() { IsOwner = true, OwnerId = Owner }, "b,c"),
        };
        foreach (var (query, expected) in cases)
        {
            // Sorting every case by message makes each expected list deterministic.
            query.Sort = "Message";
            Assert.Equal(expected, await List(query));
        }
    }

    [Fact]
    public async Task PagesAndSorts()
    {
        foreach (var message in new[] { "b", "c", "a" })
            await Save(message);
        var page = await _repository.GetAllAsync(App, new CommentQueryModel());
        // An empty query defaults to page 1 with 20 rows.
        Assert.Equal((1, 20, 3), (page.CurrentPage, page.PageSize, page.TotalRecords));
        // Without Sort the repository's default order applies, which this test pins as a,c,b
        // rather than the insertion order b,c,a.
        Assert.Equal("a,c,b", string.Join(",", page.Content.Select(x => x.Message)));
        // Ascending order a,b,c at one row per page puts b alone on page 2.
        Assert.Equal("b", await List(new() { Sort = "Message", PageSize = 1, CurrentPage = 2 }));
        Assert.Equal("c,b,a", await List(new() { Sort = "-Message" }));
    }
}
