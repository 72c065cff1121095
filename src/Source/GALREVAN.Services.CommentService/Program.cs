/*
 * Hosts the comment API as a minimal ASP.NET Core app. It registers the SQLite context, a
 * process-wide memory cache, the scoped repository, service and save/delete interceptors, plus
 * Hangfire with in-memory storage and a server so background jobs run in the same process. Every
 * route sits under an application id and forwards to ICommentService, and a middleware turns
 * ArgumentException into a 400 whose body is the exception message.
 */
using GALREVAN.CommentService.Business.Interceptors;
using GALREVAN.CommentService.PublicApis;
using GALREVAN.Communication.Business;
using GALREVAN.Communication.DB;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using Hangfire;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddDbContext<CommunicationDbContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("Communication")));
// A singleton, so one cache outlives each request and is shared by every scoped repository.
builder.Services.AddSingleton<ICacheService, MemoryCacheService>();
builder.Services.AddScoped<ICommentRepository, CommentRepository>();
builder.Services.AddScoped<ICommentService, CommentService>();
builder.Services.AddScoped<ICommentAfterSavedInterceptor, CommentAfterSavedInterceptor>();
builder.Services.AddScoped<ICommentAfterDeletedInterceptor, CommentAfterDeletedInterceptor>();
builder.Services.AddHangfire(configuration => configuration.UseInMemoryStorage());
builder.Services.AddHangfireServer();

var app = builder.Build();
// EnsureCreated builds the schema from the model when the database is new; it needs its own scope
// because the context is registered as scoped.
using (var scope = app.Services.CreateScope())
    scope.ServiceProvider.GetRequiredService<CommunicationDbContext>().Database.EnsureCreated();

// The repository refuses an unknown id with ArgumentException("CommentNotFound").
app.Use(async (context, next) =>
{
    // Registered ahead of the endpoints, so an ArgumentException from any route below lands here;
    // other exception types pass through untouched.
    try
    {
        await next(context);
    }
    catch (ArgumentException ex)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        await context.Response.WriteAsync(ex.Message);
    }
});

// A plain stand-in for the sign-in that a real deployment puts in front: the actor is the X-User-Id header.
static RequestUser Actor(Guid userId) => new RequestUser { UserId = userId };

var comments = app.MapGroup("/api/{applicationId:guid}/comments");
comments.MapGet("/", (Guid applicationId, [AsParameters] CommentQueryModel queryModel, ICommentService service) =>
    service.GetAllAsync(applicationId, queryModel));
comments.MapGet("/count", (Guid applicationId, [AsParameters] CommentQueryModel queryModel, ICommentService service) =>
    service.CountAsync(applicationId, queryModel));
comments.MapGet("/{id:guid}", (Guid applicationId, Guid id, ICommentService service) =>
    service.FindAsync(applicationId, id));
// The body binds directly to CommentEntity, and X-User-Id must parse as a Guid for the call to
// reach the service.
comments.MapPost("/", (Guid applicationId, CommentEntity comment, [FromHeader(Name = "X-User-Id")] Guid userId, ICommentService service) =>
    service.SaveAsync(applicationId, comment, Actor(userId)));
comments.MapDelete("/{id:guid}", (Guid applicationId, Guid id, [FromHeader(Name = "X-User-Id")] Guid userId, ICommentService service) =>
    service.DeleteAsync(applicationId, id, Actor(userId)));
// Unlike the single delete, this route reads no X-User-Id; the body is a JSON array of ids.
comments.MapPost("/delete-many", (Guid applicationId, [FromBody] Guid[] deleteIds, ICommentService service) =>
    service.DeleteManyAsync(applicationId, deleteIds));

app.Run();
