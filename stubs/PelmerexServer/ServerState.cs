// Stand-in for the Pelmerex status web service: accounts, billing (unpaid until a test sets it),
// projects, files, download items, activity and realtime data, kept in memory; file contents live
// in the data folder. Nothing here is the real service.
using System.Text.Json;

namespace PelmerexServer;

/// <summary>
/// The whole state of the server stand-in. Every public method runs under one lock and throws
/// ApiException with the error code the client turns into an exception.
/// </summary>
public class ServerState
{
    #region Properties

    /// <summary>
    /// Where the server prints (its console; invites stand in for e-mail).
    /// </summary>
    public TextWriter Log { get; set; } = Console.Out;

    #endregion

    #region Fields

    private const StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;

    private readonly object _lock = new();
    private readonly List<AccountRow> _accounts;
    private readonly Dictionary<string, bool> _subscriptions = [];
    private readonly Dictionary<string, AccountRow> _logins = [];
    private readonly HashSet<string> _uploaders = [];
    private readonly List<Project> _projects = [];
    private readonly List<Link> _links = [];
    private readonly Dictionary<string, DeviceState> _devices = [];
    private long _sequence;

    #endregion

    #region Constructors

    public ServerState(string accountsFile, string dataFolder, string latestVersionToken)
    {
        var options = new JsonSerializerOptions(JsonSerializerOptions.Web) { ReadCommentHandling = JsonCommentHandling.Skip };
        _accounts = JsonSerializer.Deserialize<List<AccountRow>>(File.ReadAllText(accountsFile), options) ?? [];
        DataFolder = dataFolder;
        LatestVersionToken = latestVersionToken;
        Directory.CreateDirectory(dataFolder);
        Log.WriteLine($"Pelmerex server stand-in: {_accounts.Count} accounts, data folder {dataFolder}, latest version {latestVersionToken}");
    }

    #endregion

    #region Properties

    public string DataFolder { get; }

    public string LatestVersionToken { get; }

    #endregion

    #region User and billing

    public object Login(LoginRequest request, Caller caller) => Locked(() =>
    {
        var account = Find(request.Email) ?? throw new ApiException("LOGINFAIL");
        if (account.Password != request.Password)
        {
            throw new ApiException("LOGINFAIL");
        }

        var token = Guid.NewGuid().ToString();
        _logins[token] = account;
        return UserOf(account, token, caller);
    });

    public object Logout(Caller caller) => Locked(() =>
    {
        _logins.Remove(caller.LoginToken);
        return new { };
    });

    public object GetUser(Caller caller) => Locked(() => UserOf(RequireLogin(caller), caller.LoginToken, caller));

    public object Sso(Caller caller) => Locked(() =>
        _logins.ContainsKey(caller.LoginToken) ? new { token = Guid.NewGuid().ToString() } : throw new ApiException("LOGINFAIL"));

    public object SetSubscription(SubscriptionRequest request) => Locked(() =>
    {
        var account = Find(request.Email) ?? throw new ApiException("INVALID");
        _subscriptions[account.Account] = request.Active;
        Log.WriteLine($"SUBSCRIPTION {account.Account} {(request.Active ? "Active" : "Inactive")}");
        return new { };
    });

    #endregion

    #region Projects

    public object Register(RegisterRequest request, Caller caller) => Locked(() =>
    {
        var user = RequireLogin(caller);
        if (!Subscribed(user))
        {
            throw new ApiException("SUBFAIL");
        }

        var folder = request.Folder ?? string.Empty;
        var link = _links.FirstOrDefault(item => Active(item) && item.DeviceToken == caller.DeviceToken && item.Folder == folder);
        if (link == null)
        {
            var project = new Project { DisplayName = request.DisplayName ?? Path.GetFileName(folder.TrimEnd('/')), OwnerEmail = user.Email, ProjectType = request.ProjectType };
            var owner = new Member { Project = project, Email = user.Email, ShareType = 2, DeviceName = caller.DeviceName };
            project.Members.Add(owner);
            _projects.Add(project);
            link = new Link { Member = owner, DeviceToken = caller.DeviceToken, DeviceName = caller.DeviceName, Folder = folder };
            _links.Add(link);
        }
        else if (!IsOwnerLink(link) || link.Member.Email != user.Email)
        {
            throw new ApiException("OTHEROWNER");
        }

        SetUsers(link, request.Users ?? []);
        return ProjectOf(link);
    });

    public object Attach(AttachRequest request, Caller caller) => Locked(() =>
    {
        var accessToken = request.AccessToken?.Trim() ?? string.Empty;
        var member = _projects.Where(project => !project.Removed).SelectMany(project => project.Members)
            .FirstOrDefault(item => !item.Removed && item.AccessToken != string.Empty && item.AccessToken.Equals(accessToken, IgnoreCase))
            ?? throw new ApiException("INVALID");
        var link = _links.FirstOrDefault(item => Active(item) && item.Member == member && item.DeviceToken == caller.DeviceToken);
        if (link == null)
        {
            link = new Link { Member = member, DeviceToken = caller.DeviceToken, DeviceName = caller.DeviceName };
            _links.Add(link);
            if (member.ShareType != 0)
            {
                AddAllFiles(link);
            }
        }

        link.Folder = request.Folder ?? string.Empty;
        member.DeviceName = caller.DeviceName;
        Changed(member);
        return ProjectOf(link);
    });

    public object UpdateUsers(string projectUserToken, UsersRequest request, Caller caller) => Locked(() =>
    {
        var link = RequireLink(projectUserToken, caller);
        if (!IsOwnerLink(link))
        {
            throw new ApiException("OTHEROWNER");
        }

        SetUsers(link, request.Users ?? []);
        if (!string.IsNullOrWhiteSpace(request.Message))
        {
            // The owner's message goes with the e-mail to each user (printed, as the invites are).
            foreach (var member in link.Project.Members.Where(item => !item.Removed && item != link.Member))
            {
                Log.WriteLine($"MESSAGE {member.Email}: {request.Message}");
            }
        }

        return new { users = UsersOf(link) };
    });

    public object Remove(string projectUserToken, Caller caller) => Locked(() =>
    {
        var link = RequireLink(projectUserToken, caller);
        if (IsOwnerLink(link))
        {
            link.Project.Removed = true;
            var folder = Path.Combine(DataFolder, link.Project.Token);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        link.Removed = true;
        return new { };
    });

    public object Storage(StorageRequest request, Caller caller) => Locked(() =>
    {
        var user = _logins.GetValueOrDefault(caller.LoginToken);
        var account = string.IsNullOrEmpty(request.ProjectUserToken)
            ? (user ?? throw new ApiException("LOGINTOKEN")).Account
            : AccountOf(RequireLink(request.ProjectUserToken, caller).Project);
        var allowance = Allowance(account);
        var needed = Used(account) + request.Bytes;
        return new
        {
            checkToken = Guid.NewGuid(),
            passed = needed <= allowance,
            required = request.Bytes,
            deficit = Math.Max(0, needed - allowance),
            isOwner = user != null && user.Owner && user.Account == account
        };
    });

    #endregion

    #region Transfers

    public object Validate(string projectUserToken, ValidateRequest request, Caller caller) => Locked(() =>
    {
        var link = _links.FirstOrDefault(item => item.Token == projectUserToken && item.DeviceToken == caller.DeviceToken);
        string result;
        if (link == null || !Active(link))
        {
            result = "FAIL_ProjectUnavailable";
        }
        else if (request.TransferType == 1)
        {
            var account = AccountOf(link.Project);
            result = link.Member.ShareType != 2 ? "FAIL_SyncUpDenied"
                : link.Pending.Count > 0 ? "FAIL_DownRequired"
                : Used(account) + request.Bytes > Allowance(account) ? "FAIL_ExceedFileSize"
                : "One_Success";
        }
        else
        {
            result = link.Member.ShareType == 0 ? "FAIL_SyncDownDenied" : "One_Success";
        }

        return new { result };
    });

    public object Upload(string projectUserToken, string path, DateTime modified, byte[] content, Caller caller) => Locked(() =>
    {
        var link = RequireWriter(projectUserToken, caller);
        path = CleanPath(path);
        var file = Path.Combine(DataFolder, link.Project.Token, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllBytes(file, content);
        var status = link.Project.Files.ContainsKey(path) ? "Modified" : "New";
        link.Project.Files[path] = new StoredFile(content.Length, modified.ToUniversalTime());
        Spread(link, path, status, content.Length, modified.ToUniversalTime());
        _uploaders.Add(link.Member.Email);
        return new { };
    });

    public object Delete(string projectUserToken, PathsRequest request, Caller caller) => Locked(() =>
    {
        var link = RequireWriter(projectUserToken, caller);
        foreach (var path in (request.Paths ?? []).Select(CleanPath))
        {
            if (link.Project.Files.Remove(path))
            {
                File.Delete(Path.Combine(DataFolder, link.Project.Token, path));
                Spread(link, path, "Deleted", 0, DateTime.UtcNow);
            }
        }

        return new { };
    });

    public (byte[] Content, DateTime Modified) Download(string projectUserToken, string path, Caller caller) => Locked(() =>
    {
        var link = RequireLink(projectUserToken, caller);
        if (link.Member.ShareType == 0)
        {
            throw new ApiException("FAIL_SyncDownDenied");
        }

        path = CleanPath(path);
        var file = link.Project.Files.GetValueOrDefault(path) ?? throw new ApiException("NOTFOUND");
        return (File.ReadAllBytes(Path.Combine(DataFolder, link.Project.Token, path)), file.Modified);
    });

    public object Downloads(string projectUserToken, string? token, Caller caller) => Locked(() =>
    {
        var link = RequireLink(projectUserToken, caller);
        long.TryParse(token, out var since);
        var items = link.Pending.Values.Where(item => item.Seq > since).OrderBy(item => item.Seq)
            .Select(item => new { item.ItemToken, item.ItemType, item.RelativePath, item.Status, item.Size, item.ModifiedDate }).ToList();
        return new { items, token = _sequence.ToString() };
    });

    public object DownloadsDone(string projectUserToken, ItemTokensRequest request, Caller caller) => Locked(() =>
    {
        var link = RequireLink(projectUserToken, caller);
        var done = request.ItemTokens ?? [];
        foreach (var item in link.Pending.Values.Where(item => done.Contains(item.ItemToken)).ToList())
        {
            link.Pending.Remove(item.RelativePath);
        }

        return new { };
    });

    public object AddActivity(string projectUserToken, ActivityRequest request, Caller caller) => Locked(() =>
    {
        var link = RequireLink(projectUserToken, caller);
        link.Project.Activity.Insert(0, new ActivityRecord(NameOf(link.Member.Email), link.Member.Email, link.DeviceName,
            request.TransferType ?? string.Empty, request.TransferStatus ?? string.Empty, DateTime.UtcNow.ToString("o")));
        if (request.TransferStatus == "COMPLETE" && request.Message != "#~#ZP_NOEMAILS#~#")
        {
            // The e-mail to the user who made the transfer (printed, as the invites are).
            var transfer = request.TransferType == "SYNCUP" ? "Upload" : "Download";
            Log.WriteLine($"EMAIL {link.Member.Email}: {transfer} of {link.Project.DisplayName} completed" + (string.IsNullOrEmpty(request.Message) ? "" : $" - {request.Message}"));
        }

        return new { };
    });

    public object Activity(string projectUserToken, Caller caller) => Locked(() => new { activity = RequireLink(projectUserToken, caller).Project.Activity.ToList() });

    #endregion

    #region Realtime

    public object Realtime(Caller caller) => Locked(() =>
    {
        var device = Device(caller.DeviceToken);
        var projects = _links.Where(item => Active(item) && item.DeviceToken == caller.DeviceToken)
            .Select(item => new { projectUserToken = item.Token, downloadAmount = item.Pending.Values.Sum(pending => Math.Max(pending.Size, 1)) }).ToList();
        var users = device.Users.ToList();
        device.Users.Clear();
        var data = new Dictionary<string, string>();
        if (caller.LoginToken != string.Empty)
        {
            if (!_logins.TryGetValue(caller.LoginToken, out var user))
            {
                data["Logout"] = "True";
            }
            else
            {
                var subscription = Subscribed(user) ? "Active" : "Inactive";
                if (device.Told != caller.LoginToken + subscription)
                {
                    device.Told = caller.LoginToken + subscription;
                    data["Subscription"] = subscription;
                }
            }
        }

        return new { projects, users, data };
    });

    #endregion

    #region Methods

    private T Locked<T>(Func<T> work)
    {
        lock (_lock)
        {
            return work();
        }
    }

    private AccountRow? Find(string? email) => _accounts.FirstOrDefault(item => item.Email.Equals(email?.Trim(), IgnoreCase));

    private string NameOf(string email) => Find(email)?.DisplayName ?? email;

    private AccountRow RequireLogin(Caller caller) => _logins.GetValueOrDefault(caller.LoginToken) ?? throw new ApiException("LOGINTOKEN");

    private bool Subscribed(AccountRow account) => _subscriptions.GetValueOrDefault(account.Account);

    private string AccountOf(Project project) => Find(project.OwnerEmail)?.Account ?? project.OwnerEmail;

    private long Allowance(string account) => _accounts.FirstOrDefault(item => item.Account == account && item.Owner)?.StorageBytes ?? 0;

    private long Used(string account) => _projects.Where(project => !project.Removed && AccountOf(project) == account)
        .Sum(project => project.Files.Values.Sum(file => file.Size));

    private static bool Active(Link link) => !link.Removed && !link.Member.Removed && !link.Project.Removed;

    private static bool IsOwnerLink(Link link) => link.Member.Email == link.Project.OwnerEmail;

    private Link RequireLink(string projectUserToken, Caller caller) =>
        _links.FirstOrDefault(item => item.Token == projectUserToken && item.DeviceToken == caller.DeviceToken && Active(item))
        ?? throw new ApiException("FAIL_ProjectUnavailable");

    private Link RequireWriter(string projectUserToken, Caller caller)
    {
        var link = RequireLink(projectUserToken, caller);
        return link.Member.ShareType == 2 ? link : throw new ApiException("FAIL_SyncUpDenied");
    }

    private DeviceState Device(string deviceToken)
    {
        if (!_devices.TryGetValue(deviceToken, out var device))
        {
            _devices[deviceToken] = device = new DeviceState();
        }

        return device;
    }

    private static string CleanPath(string path)
    {
        path = path.Replace('\\', '/').Trim('/');
        return path == string.Empty || path.Split('/').Any(part => part is "" or "." or "..") ? throw new ApiException("INVALID") : path;
    }

    private UserResult UserOf(AccountRow account, string loginToken, Caller caller) => new(account.Email, account.DisplayName, loginToken,
        account.Owner, Subscribed(account), _uploaders.Contains(account.Email),
        _links.Where(item => Active(item) && item.DeviceToken == caller.DeviceToken && IsOwnerLink(item) && item.Member.Email == account.Email)
            .Select(item => item.Token).ToList());

    private List<ProjectUserResult> UsersOf(Link link) => link.Project.Members.Where(item => !item.Removed && item != link.Member)
        .Select(item => new ProjectUserResult(item.ExternalToken, NameOf(item.Email), item.Email, item.DeviceName, item.ShareType, item.ShareDate)).ToList();

    private ProjectResult ProjectOf(Link link) => new(link.Project.Token, link.Token, link.Project.DisplayName,
        link.Project.ProjectType, link.Member.ShareType, IsOwnerLink(link), UsersOf(link));

    /// <summary>
    /// Makes the project's users match the list from the owner's link: new e-mails are invited,
    /// share types change, users left out are removed.
    /// </summary>
    private void SetUsers(Link ownerLink, List<UserRequest> users)
    {
        var project = ownerLink.Project;
        var wanted = users.Where(item => !string.IsNullOrWhiteSpace(item.Email) && !item.Email.Trim().Equals(project.OwnerEmail, IgnoreCase))
            .DistinctBy(item => item.Email!.Trim().ToLowerInvariant()).ToList();
        foreach (var member in project.Members.Where(item => !item.Removed && item != ownerLink.Member
                     && !wanted.Any(user => user.Email!.Trim().Equals(item.Email, IgnoreCase))).ToList())
        {
            member.Removed = true;
            Changed(member, ownerLink);
        }

        foreach (var user in wanted)
        {
            var member = project.Members.FirstOrDefault(item => !item.Removed && item.Email.Equals(user.Email!.Trim(), IgnoreCase));
            if (member == null)
            {
                member = new Member { Project = project, Email = Find(user.Email)?.Email ?? user.Email!.Trim(), ShareType = user.ShareType, AccessToken = Guid.NewGuid().ToString() };
                project.Members.Add(member);
                Log.WriteLine($"INVITE {member.Email} pelmerex://fullregistration?accesstoken={member.AccessToken}");
            }
            else if (member.ShareType != user.ShareType)
            {
                var wasBlocked = member.ShareType == 0;
                member.ShareType = user.ShareType;
                foreach (var link in _links.Where(item => Active(item) && item.Member == member))
                {
                    if (user.ShareType == 0)
                    {
                        link.Pending.Clear();
                    }
                    else if (wasBlocked)
                    {
                        AddAllFiles(link);
                    }
                }
            }
            else
            {
                continue;
            }

            Changed(member, ownerLink);
        }
    }

    /// <summary>
    /// Queues a user change for every device of the project's other users, except the link that
    /// made the change (it has the answer).
    /// </summary>
    private void Changed(Member member, Link? source = null)
    {
        foreach (var link in _links.Where(item => Active(item) && item.Project == member.Project && item.Member != member && item != source))
        {
            Device(link.DeviceToken).Users.Add(new UserEvent(link.Token, member.ExternalToken, !member.Removed, member.ShareType,
                NameOf(member.Email), member.Email, member.DeviceName, member.ShareDate));
        }
    }

    private void AddAllFiles(Link link)
    {
        foreach (var (path, file) in link.Project.Files)
        {
            AddPending(link, path, "New", file.Size, file.Modified);
        }
    }

    /// <summary>
    /// Gives every other non-blocked device of the project a download item for the path.
    /// </summary>
    private void Spread(Link source, string path, string status, long size, DateTime modified)
    {
        foreach (var link in _links.Where(item => Active(item) && item.Project == source.Project && item != source && item.Member.ShareType != 0))
        {
            AddPending(link, path, status, size, modified);
        }
    }

    private void AddPending(Link link, string path, string status, long size, DateTime modified)
    {
        // A changed file the device never received stays New.
        if (status == "Modified" && link.Pending.TryGetValue(path, out var old) && old.Status == "New")
        {
            status = "New";
        }

        link.Pending[path] = new PendingItem(Guid.NewGuid().ToString(), ++_sequence, "File", path, status, size, modified);
    }

    #endregion
}
