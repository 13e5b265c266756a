// Stand-in for the Sellario task service that the Wildcat server forwards /oauth/sellario/api to:
// users, projects, tasks, comments, followers and invitations in memory, seeded from settings.json.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;

class SellarioUser
{
    public int Id { get; set; }
    public string Email { get; set; }
    public string Name { get; set; }
    public string Role { get; set; }
    public List<int> Favorites { get; set; } = new();
    public List<int> FavoriteProjects { get; set; } = new();
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}

class SellarioProject
{
    public int Id { get; set; }
    public string Name { get; set; }
    public bool Active { get; set; } = true;
}

class SellarioTask
{
    public int Id, Progress, ProjectId, CreatorId;
    public int? OwnerId, TimeEstimate, TimeActual;
    public string Name, State = "active";
    public DateTime CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow;
    public DateTime? TargetDate, StartDate;
    public List<(string Text, DateTime CreatedAt)> Comments = new();
    public List<int> Followers = new();
}

class SellarioService
{
    static readonly JsonSerializerOptions _options = new() { PropertyNameCaseInsensitive = true };
    readonly List<SellarioUser> _users;
    readonly List<SellarioProject> _projects;
    readonly List<SellarioTask> _tasks = new();
    readonly int _defaultProjectId;
    int _lastInvitationId;

    public SellarioService(JsonObject settings)
    {
        _users = settings["users"].Deserialize<List<SellarioUser>>(_options);
        _projects = settings["projects"].Deserialize<List<SellarioProject>>(_options);
        _defaultProjectId = (int)settings["defaultProjectId"];
    }

    /// <summary>Answers one forwarded call for the Sellario user who has the Wildcat user's email address.</summary>
    public IResult Handle(User wildcatUser, string url, string type, JsonObject p)
    {
        var user = wildcatUser == null ? null : _users.FirstOrDefault(u => u.Email == wildcatUser.EmailAddress);
        if (user == null)
        {
            return Reply(401, "SELLARIO_TOKEN_ERROR", Fail(401, "No valid token for this session"));
        }
        var taskMatch = Regex.Match(url ?? "", @"^/task/(\d+)(/comment|/follower)?$");
        var task = taskMatch.Success ? _tasks.FirstOrDefault(t => t.Id == int.Parse(taskMatch.Groups[1].Value)) : null;
        if (taskMatch.Success && task == null)
        {
            return Error(404, "Task not found");
        }
        switch (type + " " + (taskMatch.Success ? "/task/{id}" + taskMatch.Groups[2].Value : url))
        {
            case "GET /user":
                var me = UserRecord(user);
                me["connections"] = new JsonObject
                {
                    ["favorites"] = Users(_users.Where(u => user.Favorites.Contains(u.Id))),
                    ["others"] = Users(_users.Where(u => u != user && !user.Favorites.Contains(u.Id)))
                };
                return Ok(new JsonObject { ["user"] = me });
            case "GET /users":
                var name = Str(p, "name");
                var users = _users.Where(u => u != user && (name == null || u.Name.Contains(name, StringComparison.OrdinalIgnoreCase)))
                    .Skip(Int(p, "offset") ?? 0).Take(Int(p, "limit") ?? int.MaxValue);
                return Ok(new JsonObject { ["users"] = new JsonObject { ["others"] = Users(users) } });
            case "GET /projects":
                return Ok(new JsonObject
                {
                    ["projects"] = new JsonObject
                    {
                        ["favorites"] = Projects(_projects.Where(x => user.FavoriteProjects.Contains(x.Id))),
                        ["others"] = Projects(_projects.Where(x => !user.FavoriteProjects.Contains(x.Id)))
                    }
                });
            case "POST /project":
                if (string.IsNullOrEmpty(Str(p, "name")))
                {
                    return Error(422, "Project name is required");
                }
                var project = new SellarioProject { Id = _projects.Max(x => x.Id) + 1, Name = Str(p, "name") };
                _projects.Add(project);
                return Ok(new JsonObject { ["project"] = ProjectRecord(project) });
            case "GET /tasks":
                return Ok(new JsonObject { ["tasks"] = new JsonArray(FindTasks(p).Select(t => (JsonNode)TaskRecord(t)).ToArray()) });
            case "POST /task":
                if (string.IsNullOrEmpty(Str(p, "name")))
                {
                    return Error(422, "Task name is required");
                }
                task = new SellarioTask { Id = _tasks.Count + 1, CreatorId = user.Id, ProjectId = _defaultProjectId };
                return Update(task, p, () => _tasks.Add(task));
            case "GET /task/{id}":
                return Ok(new JsonObject { ["task"] = TaskRecord(task) });
            case "PUT /task/{id}":
                return Update(task, p, () => { });
            case "POST /task/{id}/comment":
                var text = HttpUtility.UrlDecode(Str(p, "text") ?? "");
                if (text.Length == 0)
                {
                    return Error(422, "Comment text is required");
                }
                task.Comments.Add((text, DateTime.UtcNow));
                return Ok(new JsonObject { ["comment"] = CommentRecord(task.Comments.Last()) });
            case "POST /task/{id}/follower":
                var ids = Str(p, "follower_id") == null ? new List<int>() : JsonSerializer.Deserialize<List<int>>(Str(p, "follower_id"));
                var followers = ids.Select(id => _users.FirstOrDefault(u => u.Id == id)).Concat(ByAddresses(Str(p, "addresses"))).ToList();
                if (followers.Contains(null))
                {
                    return Error(404, "User not found");
                }
                task.Followers.AddRange(followers.Select(f => f.Id).Except(task.Followers).Distinct());
                return Ok(new JsonObject { ["followers"] = Users(task.Followers.Select(id => _users.First(u => u.Id == id))) });
            case "POST /invitations":
                return Ok(new JsonObject { ["activity"] = Invite(user, Str(p, "addresses"), HttpUtility.UrlDecode(Str(p, "personalized_message_encoded") ?? "")) });
        }
        return Error(404, "Unknown API call " + type + " " + url);
    }

    /// <summary>Sets the task fields the parameters give, checking the owner and project first.</summary>
    IResult Update(SellarioTask task, JsonObject p, Action commit)
    {
        var owner = p.ContainsKey("owner_id") ? _users.FirstOrDefault(u => u.Id == Int(p, "owner_id")) : null;
        if (Int(p, "owner_id") != null && owner == null)
        {
            return Error(404, "Owner not found");
        }
        if (Int(p, "project_id") != null && _projects.All(x => x.Id != Int(p, "project_id")))
        {
            return Error(404, "Project not found");
        }
        if (p.ContainsKey("name") && string.IsNullOrEmpty(Str(p, "name")))
        {
            return Error(422, "Task name is required");
        }
        task.Name = Str(p, "name") ?? task.Name;
        task.ProjectId = Int(p, "project_id") ?? task.ProjectId;
        task.Progress = Int(p, "progress") ?? task.Progress;
        if (p.ContainsKey("owner_id"))
        {
            task.OwnerId = owner?.Id;
        }
        if (Str(p, "owner_email_address") != null)
        {
            task.OwnerId = _users.FirstOrDefault(u => u.Email == Str(p, "owner_email_address"))?.Id;
        }
        task.TimeEstimate = p.ContainsKey("time_estimate") ? Int(p, "time_estimate") : task.TimeEstimate;
        task.TimeActual = p.ContainsKey("time_actual") ? Int(p, "time_actual") : task.TimeActual;
        task.StartDate = p.ContainsKey("start_date") ? Date(p, "start_date") : task.StartDate;
        task.TargetDate = p.ContainsKey("target_date") ? Date(p, "target_date") : task.TargetDate;
        task.Followers.AddRange(ByAddresses(Str(p, "addresses")).Where(u => u != null).Select(u => u.Id).Except(task.Followers));
        task.UpdatedAt = DateTime.UtcNow;
        commit();
        return Ok(new JsonObject { ["task"] = TaskRecord(task) });
    }

    /// <summary>Applies every filter that the parameters give.</summary>
    IEnumerable<SellarioTask> FindTasks(JsonObject p)
    {
        IEnumerable<SellarioTask> tasks = _tasks;
        if (Str(p, "name") != null)
        {
            tasks = tasks.Where(t => string.Equals(t.Name, Str(p, "name"), StringComparison.OrdinalIgnoreCase));
        }
        if (Str(p, "state") != null)
        {
            tasks = tasks.Where(t => Str(p, "state").Split(',').Contains(t.State));
        }
        var dateFilters = new (string Name, Func<SellarioTask, DateTime?> Field, Func<int, bool> Test)[]
        {
            ("target_date_after", t => t.TargetDate, c => c > 0), ("target_date_before", t => t.TargetDate, c => c < 0),
            ("start_after", t => t.StartDate, c => c > 0), ("start_before", t => t.StartDate, c => c < 0),
            ("start_on", t => t.StartDate, c => c == 0)
        };
        foreach (var filter in dateFilters.Where(f => Date(p, f.Name) != null))
        {
            tasks = tasks.Where(t => filter.Field(t) != null && filter.Test(filter.Field(t).Value.CompareTo(Date(p, filter.Name).Value))).ToList();
        }
        if (Int(p, "progress_greater") != null)
        {
            tasks = tasks.Where(t => t.Progress > Int(p, "progress_greater"));
        }
        if (Int(p, "progress_not") != null)
        {
            tasks = tasks.Where(t => t.Progress != Int(p, "progress_not"));
        }
        if (Int(p, "progress_less") != null)
        {
            tasks = tasks.Where(t => t.Progress < Int(p, "progress_less"));
        }
        return tasks.Take(Int(p, "limit") ?? int.MaxValue).ToList();
    }

    /// <summary>Invites each valid address that has no user yet; others are reported as existing or invalid.</summary>
    JsonObject Invite(SellarioUser actor, string addresses, string message)
    {
        var invitations = new JsonArray();
        var invitees = new List<SellarioUser>();
        var existing = new List<SellarioUser>();
        var invalid = new List<string>();
        foreach (var address in (addresses ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var user = _users.FirstOrDefault(u => string.Equals(u.Email, address, StringComparison.OrdinalIgnoreCase));
            if (!Regex.IsMatch(address, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                invalid.Add(address);
            }
            else if (user != null)
            {
                existing.Add(user);
            }
            else
            {
                user = new SellarioUser { Id = _users.Max(u => u.Id) + 1, Email = address, Name = address, Role = "basic" };
                _users.Add(user);
                invitees.Add(user);
                invitations.Add(new JsonObject
                {
                    ["accepted"] = false, ["invitee"] = UserRecord(user), ["path"] = "/invitations/" + ++_lastInvitationId,
                    ["personalized_message"] = message
                });
            }
        }
        return new JsonObject
        {
            ["actor"] = UserRecord(actor), ["invitations"] = invitations, ["invitees"] = Users(invitees),
            ["existing_users"] = Users(existing), ["warnings"] = new JsonObject { ["invalid_emails"] = new JsonArray(invalid.Select(a => (JsonNode)a).ToArray()) }
        };
    }

    IEnumerable<SellarioUser> ByAddresses(string addresses) =>
        (addresses ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(a => _users.FirstOrDefault(u => string.Equals(u.Email, a, StringComparison.OrdinalIgnoreCase)));

    static string Str(JsonObject p, string name) => p[name] is JsonValue v ? v.ToString() : null;

    static int? Int(JsonObject p, string name) => int.TryParse(Str(p, name), out var value) ? value : null;

    static DateTime? Date(JsonObject p, string name) =>
        DateTime.TryParseExact(Str(p, name), "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null;

    static string DateTimeText(DateTime value) => value.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

    static string DayText(DateTime? value) => value?.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

    static JsonObject UserRecord(SellarioUser u) => new()
    {
        ["id"] = u.Id, ["name"] = u.Name, ["path"] = "/users/" + u.Id, ["email_address"] = u.Email, ["role"] = u.Role,
        ["created_at"] = DateTimeText(u.CreatedAt)
    };

    static JsonArray Users(IEnumerable<SellarioUser> users) => new(users.Select(u => (JsonNode)UserRecord(u)).ToArray());

    static JsonObject ProjectRecord(SellarioProject x) => new() { ["id"] = x.Id, ["name"] = x.Name, ["path"] = "/projects/" + x.Id, ["active"] = x.Active };

    static JsonArray Projects(IEnumerable<SellarioProject> projects) => new(projects.Select(x => (JsonNode)ProjectRecord(x)).ToArray());

    static JsonObject CommentRecord((string Text, DateTime CreatedAt) comment) => new() { ["text"] = comment.Text, ["created_at"] = DateTimeText(comment.CreatedAt) };

    JsonObject TaskRecord(SellarioTask t) => new()
    {
        ["id"] = t.Id, ["name"] = t.Name, ["path"] = "/tasks/" + t.Id, ["state"] = t.State, ["created_at"] = DateTimeText(t.CreatedAt),
        ["updated_at"] = DateTimeText(t.UpdatedAt), ["target_date"] = DayText(t.TargetDate), ["start_date"] = DayText(t.StartDate),
        ["time_estimate"] = t.TimeEstimate, ["time_actual"] = t.TimeActual, ["progress"] = t.Progress,
        ["owner"] = t.OwnerId == null ? null : UserRecord(_users.First(u => u.Id == t.OwnerId)),
        ["project"] = ProjectRecord(_projects.First(x => x.Id == t.ProjectId)),
        ["creator"] = UserRecord(_users.First(u => u.Id == t.CreatorId)),
        ["comments"] = new JsonArray(t.Comments.Select(c => (JsonNode)CommentRecord(c)).ToArray())
    };

    static JsonObject Fail(int code, string message) => new() { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } };

    static IResult Error(int status, string message) => Reply(status, "SELLARIO_ERROR", Fail(status, message));

    static IResult Ok(JsonObject body) => Results.Text(body.ToJsonString(), "application/json");

    static IResult Reply(int status, string errorType, JsonObject body) => new ErrorReply(status, errorType, body.ToJsonString());

    /// <summary>A failed reply with its ERRORTYPE header.</summary>
    class ErrorReply(int status, string errorType, string body) : IResult
    {
        public Task ExecuteAsync(HttpContext context)
        {
            context.Response.StatusCode = status;
            context.Response.Headers["ERRORTYPE"] = errorType;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(body);
        }
    }
}
