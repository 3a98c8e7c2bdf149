/*
 * Supplies the English texts shown in the UI from a fixed static table. Keys follow a
 * Page_Action_Case pattern, and texts with {0} are format strings that callers fill in. A plain
 * key lookup falls back to the key itself. An exception is first looked up under
 * {prefix}_ERROR_{code} and otherwise gets a generic text chosen by its ExceptionType, followed by
 * the exception's message.
 */
using LorraLix.Exceptions;

namespace PelmerexLink.Language;

/// <summary>
/// The English display texts. An exception is shown by the text of its code under the caller's
/// prefix ({prefix}_ERROR_{code}) where one exists, else by one text per exception type.
/// </summary>
public class UILanguageEnglish : IUILanguage
{
    #region Fields

    /// <summary>
    /// The dictionary uses the default case-sensitive comparer, so LogIn_LogIn_NoDetails and a key
    /// spelled Login_LogIn_NoDetails are different keys. Callers must match the exact case.
    /// </summary>
    private static readonly Dictionary<string, string> Texts = new()
    {
        ["AboutUs_About"] = "Pelmerex shares project folders between the members of a team and keeps a backup of them.",
        ["AboutUs_Copyright"] = "Copyright © Pelmerex. All rights reserved.",
        ["AboutUs_Update_Available"] = "A new version of Pelmerex is available. Do you want to update now?",
        ["AboutUs_Update_Title"] = "Check for Updates",
        ["AboutUs_Update_UpToDate"] = "Pelmerex is up to date.",
        ["About_Button_Website"] = "Visit Website",
        ["About_Title"] = "About Pelmerex",
        ["Attach_Attach_NoToken"] = "Please enter the access token from your invitation.",
        ["Attach_Attach_Title"] = "Attach Folder",
        ["AutoLogout_Message_RemovedUser"] = "You have been logged out because your login is no longer valid.",
        ["AutoLogout_Title"] = "Logged Out",
        ["LogIn_LogIn_NoDetails"] = "Please enter your e-mail address and password.",
        ["Login_Content"] = "Log in with your Pelmerex account to share folders.",
        ["Login_ContentLinkText"] = "No account yet?",
        ["Login_Description"] = "Log In",
        ["Login_Login_ERROR_PELMEREXOUTOFDATE"] = "This version of Pelmerex is out of date. Do you want to update now?",
        ["Login_Login_Incorrect"] = "The e-mail address or password is incorrect.",
        ["Main_Button_Login"] = "Log In",
        ["Main_Button_Logout"] = "Log Out",
        ["Main_Delete_Confirm"] = "Unlink this folder from Pelmerex? The files in the folder stay where they are.",
        ["Main_Delete_Title"] = "Unlink Folder",
        ["Main_FolderSet_InUse"] = "This folder is already in use by Pelmerex.",
        ["Main_Logout_Confirm"] = "Do you want to log out?",
        ["Main_Open_Project_Content"] = "The folder {0} could not be found.",
        ["Main_Open_Project_Title"] = "Open Folder",
        ["Main_Register_ERROR_PELMEREXOUTOFDATE"] = "This version of Pelmerex is out of date. Do you want to update now?",
        ["Main_Register_Invalid"] = "The access token is not valid.",
        ["Main_Register_Title"] = "Attach Folder",
        ["Main_SyncDown_Denied"] = "You are not allowed to download this folder.",
        ["Main_SyncDown_DownRequired"] = "Please download the latest changes first.",
        ["Main_SyncDown_ERROR_PELMEREXOUTOFDATE"] = "This version of Pelmerex is out of date. Do you want to update now?",
        ["Main_SyncDown_LocalStorage"] = "There is not enough free space on this computer for the download.",
        ["Main_SyncDown_NoFolder"] = "The folder {0} could not be found.",
        ["Main_SyncDown_Title"] = "Download",
        ["Main_SyncUp_Denied"] = "You have 1-way access to this folder and cannot upload changes.",
        ["Main_SyncUp_ERROR_PELMEREXOUTOFDATE"] = "This version of Pelmerex is out of date. Do you want to update now?",
        ["Main_SyncUp_FileSize"] = "A file is larger than the largest file allowed.",
        ["Main_SyncUp_LocalStorage"] = "There is not enough free space on this computer for the upload.",
        ["Main_SyncUp_NoFolder"] = "The folder {0} could not be found.",
        ["Main_SyncUp_Title"] = "Upload",
        ["Main_Sync_ProjectUnavailable"] = "This folder is no longer available.",
        ["Main_Sync_ReleaseInProgress"] = "A backup of this folder is in progress. Please try again later.",
        ["Main_Sync_SQLError"] = "The server could not handle the request. Please try again later.",
        ["Main_Sync_TeamLeader"] = "The owner of this folder uses an older version of Pelmerex.",
        ["ManageProjectSummary_Disconnect_DefaultError"] = "The folder could not be unlinked.",
        ["ManageProjectSummary_Disconnect_ERROR_PELMEREXOUTOFDATE"] = "This version of Pelmerex is out of date. Do you want to update now?",
        ["Menu_About"] = "About",
        ["NoSubscription_Content_NotOwner"] = "Your account has no subscription. Please ask the owner of your account to subscribe.",
        ["NoSubscription_Content_Owner"] = "A subscription is needed to share folders.",
        ["NoSubscription_Description_Owner"] = "Subscribe",
        ["ShareFolderExists_Label_Main"] = "This folder is already shared.",
        ["ShareFolderFolderSpace_Label_Main"] = "This folder cannot be used: a folder name in its path ends in a space, or the free space of its drive could not be found.",
        ["ShareFolderParent_Label_Main"] = "This folder holds a folder that is already shared.",
        ["ShareFolderRestricted_Label_Main"] = "This folder cannot be shared.",
        ["ShareFolderSub_Button_Subscribe"] = "Subscribe",
        ["ShareFolder_Backup_Confirm"] = "No users were added, so the folder will be backed up only. Continue?",
        ["ShareFolder_Backup_Title"] = "Back Up Folder",
        ["ShareFolder_Browse_AnotherOwner"] = "This folder is shared by another owner.",
        ["ShareFolder_Browse_CriticalError"] = "The last transfer of this folder failed.",
        ["ShareFolder_Browse_DefaultError"] = "This folder cannot be shared.",
        ["ShareFolder_Browse_Title"] = "Share Folder",
        ["ShareFolder_Purchase_Error"] = "The account site could not be opened.",
        ["ShareFolder_Purchase_LoginError"] = "Please log in again to buy storage.",
        ["ShareFolder_Share_Confirm"] = "Share this folder with the users added?",
        ["ShareFolder_Share_ERROR_PELMEREXOUTOFDATE"] = "This version of Pelmerex is out of date. Do you want to update now?",
        ["ShareFolder_Share_InvalidUnity"] = "This folder is not a Unity project.",
        ["ShareFolder_Share_LoginToken"] = "Your login has expired. Please log in again.",
        ["ShareFolder_Share_MissingMessage"] = "Please enter a message for the users.",
        ["ShareFolder_Share_SubFail"] = "Your account has no active subscription.",
        ["ShareFolder_Share_Title"] = "Share Folder",
        ["ShareFolder_Subscribe_Error"] = "The account site could not be opened.",
        ["ShareFolder_Subscribe_LoginError"] = "Please log in again to subscribe.",
        ["ShareProject_Path"] = "Choose a folder to share.",
        ["SpaceRequired_Label_Main"] = "Your account needs {0} more of storage. Do you want to buy more?",
        ["SpaceRequired_Share_NotOwner"] = "The account needs {0} more of storage. Please ask the owner of your account.",
        ["SpaceRequired_Upload_NotOwner"] = "The account needs {0} more of storage. Please ask the owner of your account.",
        ["Subscribe_Content"] = "Subscribe to share folders with your team.",
        ["Subscribe_ContentLinkText"] = "Manage your account:",
        ["UploadsAndDownloads_Description"] = "Folders with changes to upload or download."
    };

    #endregion

    #region Interface methods

    public string GetDisplayText(string key)
    {
        // A missing key is returned as it is, so a text that is missing shows up in the UI as its
        // own key rather than as an error.
        return Texts.TryGetValue(key, out var text) ? text : key;
    }

    public string GetDisplayText(Exception ex, ExceptionType exceptionType, string keyPrefix)
    {
        // Only PelmerexOutOfDateException gets a fixed code. Every other exception uses its
        // message as the code. For example, that exception with keyPrefix Main_SyncUp looks up
        // Main_SyncUp_ERROR_PELMEREXOUTOFDATE, which is present.
        var code = ex is PelmerexOutOfDateException ? "PELMEREXOUTOFDATE" : ex.Message;
        if (Texts.TryGetValue($"{keyPrefix}_ERROR_{code}", out var text))
        {
            return text;
        }

        // This is the fallback when no code text exists. For example, an HTTP exception with
        // message Timeout and prefix Login_Login, which has no matching entry, gives "The Pelmerex
        // server could not be reached. Timeout".
        return exceptionType switch
        {
            ExceptionType.HTTP => $"The Pelmerex server could not be reached. {ex.Message}",
            ExceptionType.PROGRAM => $"Pelmerex could not finish the request. {ex.Message}",
            _ => $"An error occurred. {ex.Message}"
        };
    }

    #endregion
}
