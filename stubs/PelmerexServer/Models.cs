// Stand-in for the Pelmerex status web service: the records it keeps in memory and the JSON it
// reads and writes. Nothing here is the real service.
namespace PelmerexServer;

#region Stored state

/// <summary>
/// A seed account row of accounts.json. Rows with the same Account form one account.
/// </summary>
public record AccountRow(string Email, string Password, string DisplayName, long StorageBytes, bool Owner, string Account);

/// <summary>
/// A registered folder with its users, files and activity.
/// </summary>
public class Project
{
    public string Token { get; } = Guid.NewGuid().ToString();
    public string DisplayName { get; set; } = string.Empty;
    public string OwnerEmail { get; set; } = string.Empty;
    public int ProjectType { get; set; }
    public bool Removed { get; set; }
    public List<Member> Members { get; } = [];
    public Dictionary<string, StoredFile> Files { get; } = [];
    public List<ActivityRecord> Activity { get; } = [];
}

/// <summary>
/// A user of a project; the access token is the invite (empty for the owner).
/// </summary>
public class Member
{
    public required Project Project { get; init; }
    public string ExternalToken { get; } = Guid.NewGuid().ToString();
    public string Email { get; set; } = string.Empty;
    public int ShareType { get; set; }
    public string ShareDate { get; } = DateTime.UtcNow.ToString("o");
    public string AccessToken { get; set; } = string.Empty;
    public string DeviceName { get; set; } = string.Empty;
    public bool Removed { get; set; }
}

/// <summary>
/// One device's link to a project (the project user token) with its pending download items.
/// </summary>
public class Link
{
    public string Token { get; } = Guid.NewGuid().ToString();
    public required Member Member { get; init; }
    public Project Project => Member.Project;
    public string DeviceToken { get; set; } = string.Empty;
    public string DeviceName { get; set; } = string.Empty;
    public string Folder { get; set; } = string.Empty;
    public bool Removed { get; set; }
    public Dictionary<string, PendingItem> Pending { get; } = [];
}

/// <summary>
/// What the server tells a device on its next realtime poll.
/// </summary>
public class DeviceState
{
    public List<UserEvent> Users { get; } = [];
    public string Told { get; set; } = string.Empty;
}

public record StoredFile(long Size, DateTime Modified);

public record PendingItem(string ItemToken, long Seq, string ItemType, string RelativePath, string Status, long Size, DateTime ModifiedDate);

public record ActivityRecord(string Name, string Email, string DeviceName, string TransferType, string TransferStatus, string TransferDate);

public record UserEvent(string ProjectUserToken, string ExternalToken, bool IsActive, int ShareType, string Name, string Email, string DeviceName, string ShareDate);

#endregion

#region Requests and answers

/// <summary>
/// The headers of a call: device token, device name, login token.
/// </summary>
public record Caller(string DeviceToken, string DeviceName, string LoginToken);

public record LoginRequest(string? Email, string? Password);

public record UserRequest(string? Email, int ShareType);

public record RegisterRequest(string? Folder, string? DisplayName, int ProjectType, List<UserRequest>? Users);

public record AttachRequest(string? AccessToken, string? Folder);

public record UsersRequest(List<UserRequest>? Users, string? Message);

public record StorageRequest(string? ProjectUserToken, long Bytes);

public record ValidateRequest(int TransferType, long Bytes);

public record PathsRequest(List<string>? Paths);

public record ItemTokensRequest(List<string>? ItemTokens);

public record ActivityRequest(string? TransferType, string? TransferStatus, string? Message);

public record SubscriptionRequest(string? Email, bool Active);

public record UserResult(string Email, string DisplayName, string LoginToken, bool Owner, bool Subscription, bool FirstUploadComplete, List<string> OwnedProjects);

public record ProjectUserResult(string ExternalToken, string Name, string Email, string DeviceName, int ShareType, string ShareDate);

public record ProjectResult(string ProjectToken, string ProjectUserToken, string DisplayName, int ProjectType, int ShareType, bool Owner, List<ProjectUserResult> Users);

/// <summary>
/// A refused call: answered as HTTP 400 with {"error": code}.
/// </summary>
public class ApiException(string code) : Exception(code);

#endregion
