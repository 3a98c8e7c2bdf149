/*
 * Registers a project with the server and then stores the result locally. Either a new shared
 * folder (RegisterAsync) or an attachment to an existing project by access token
 * (RegisterUserAsync) is sent to the server. Both paths pass the server's reply to Store. Store
 * writes the project row, replaces its user rows and, for an owner, records the token in zp_User.
 * All of these writes run in one transaction, and Store then builds the ProjectModel returned to
 * the caller.
 */
using LorraLix.DataAccess;
using LorraLix.Models;
using PelmerexLink.Helper;
using PelmerexLink.Models;

namespace PelmerexLink.Projects;

/// <summary>
/// Registers a folder as a new project, or this device as a user of a shared project (by its
/// access token), with the server, and stores the project and its users in zp_Project and
/// zp_ProjectUser.
/// </summary>
public class ProjectCreate : IProjectCreate
{
    #region Fields

    private readonly ServerConnection _server;
    private readonly IDataAccessor _dataAccessor;

    #endregion

    #region Constructors

    public ProjectCreate(ServerConnection server, IDataAccessor dataAccessor)
    {
        _server = server;
        _dataAccessor = dataAccessor;
    }

    #endregion

    #region Interface methods

    /// <summary>
    /// The access token is trimmed, so spaces copied along with it from an invitation do not make
    /// it fail.
    /// </summary>
    public async Task<ProjectModel> RegisterUserAsync(string accessToken, string folder, Settings settings) =>
        Store(await _server.SendAsync<ServerProject>(HttpMethod.Post, "api/projects/attach", new { accessToken = accessToken.Trim(), folder }, settings), folder);

    public async Task<ProjectModel?> RegisterAsync(string folder, ProjectTypes projectType, List<ProjectUserModel> users, Settings settings)
    {
        var body = new
        {
            folder,
            displayName = Path.GetFileName(folder.TrimEnd('/', '\\')),
            projectType = (int)projectType,
            users = users.Select(user => new { email = user.Email, shareType = (int)user.ShareType })
        };
        return Store(await _server.SendAsync<ServerProject>(HttpMethod.Post, "api/projects", body, settings), folder);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Store always returns a model. RegisterAsync's nullable result is never null on this path.
    /// </summary>
    private ProjectModel Store(ServerProject project, string folder)
    {
        var token = project.ProjectUserToken;
        var requests = new List<DataRequest>
        {
            LocalData.Request(
                "INSERT INTO zp_Project (ProjectUserToken, ProjectToken, DisplayName, ProjectFolder, Owner, ProjectType, ShareType) " +
                "VALUES ($token, $projectToken, $displayName, $folder, $owner, $projectType, $shareType) " +
                "ON CONFLICT (ProjectUserToken) DO UPDATE SET DisplayName = excluded.DisplayName, ProjectFolder = excluded.ProjectFolder, " +
                "Owner = excluded.Owner, ShareType = excluded.ShareType;",
                ("$token", token), ("$projectToken", project.ProjectToken), ("$displayName", project.DisplayName), ("$folder", folder),
                ("$owner", project.Owner), ("$projectType", project.ProjectType), ("$shareType", project.ShareType)),
            LocalData.Request("DELETE FROM zp_ProjectUser WHERE ProjectUserToken = $token;", ("$token", token))
        };
        requests.AddRange(project.Users.Select(user => LocalData.Request(
            "INSERT INTO zp_ProjectUser (ProjectUserToken, ExternalToken, Name, Email, DeviceName, ShareType, ShareDate) " +
            "VALUES ($token, $externalToken, $name, $email, $deviceName, $shareType, $shareDate);",
            ("$token", token), ("$externalToken", user.ExternalToken), ("$name", user.Name), ("$email", user.Email),
            ("$deviceName", user.DeviceName), ("$shareType", user.ShareType), ("$shareDate", user.ShareDate))));
        if (project.Owner)
        {
            // The logged-in user's row lists the projects it owns, for marking them after a restart.
            requests.Add(LocalData.Request(
                "UPDATE zp_User SET OwnedProjects = CASE WHEN OwnedProjects = '' THEN $token ELSE OwnedProjects || ',' || $token END " +
                "WHERE ',' || OwnedProjects || ',' NOT LIKE '%,' || $token || ',%';", ("$token", token)));
        }

        // An empty path selects the accessor's default database. The whole batch is one
        // transaction, so a failed user insert also undoes the project row.
        _dataAccessor.Execute(requests, string.Empty);
        // The new model starts with SendEmails on and zero pending amounts.
        return new ProjectModel
        {
            ProjectUserToken = token,
            DisplayName = project.DisplayName,
            ProjectFolder = folder,
            Owner = project.Owner,
            ProjectType = (ProjectTypes)project.ProjectType,
            SendEmails = true,
            ProjectUsers = project.Users.Select(user =>
                new ProjectUserModel(user.ExternalToken, user.Name, user.Email, user.DeviceName, (ShareTypes)user.ShareType, user.ShareDate)).ToList()
        };
    }

    #endregion
}
