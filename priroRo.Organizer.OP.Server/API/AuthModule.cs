/*
 * Serves the login endpoint that issues tokens through the injected tokenizer, plus three routes
 * that report token checks, permissions and backup settings. The installation mode decides the
 * path: in single-computer mode every caller gets a fixed administrator identity and full
 * permissions, otherwise the user is looked up in the SQLite context. Each route other than login
 * first checks Context.CurrentUser, which is only set when a valid token came with the request.
 */
using priroRo.Organizer.OP.Common;
using priroRo.Organizer.OP.SQLiteDAL;
using Nancy;
using Nancy.Authentication.Token;
using System.Linq;


namespace priroRo.Organizer.OP.Server.API
{
    public class AuthModule : NancyModule
    {
        private Permission AllPermissions => Permission.AllPermissions;

        public AuthModule(ITokenizer tokenizer) : base()
        {
            // Returns 200 with no body and no user check.
            Get["/verify"] = _ => HttpStatusCode.OK;
            Get["/auth/permissions"] = _ =>
            {
                if (Context.CurrentUser != null)
                {
                    // In single-computer mode full permissions are returned without any database
                    // lookup.
                    if (Settings.Configuration.InstallationMode == InstallationMode.SingleComputer)
                    {
                        return AllPermissions;
                    }
                    else
                    {
                        using (priroRoOrganizerContext db = new priroRoOrganizerContext())
                        {
                            // Matching here is exact on the username, unlike the lower-cased match
                            // at login, so a user whose stored name differs in case from the token
                            // name falls through to Unauthorized.
                            User user = db.Users.SingleOrDefault(u => u.Username == Context.CurrentUser.UserName);
                            if (user != null)
                            {
                                if (user.IsAdministrator == true)
                                {
                                    return AllPermissions;
                                }
                                else
                                {
                                    return user.Permissions;
                                }
                            }
                        }
                    }
                }
                // Reached when there is no current user, or when the token's user no longer exists
                // in the database.
                return HttpStatusCode.Unauthorized;
            };
            
            Get["/auth/backupinfo"] = _ =>
            {
                if (Context.CurrentUser != null)
                {
                    // The configuration is read again before each response, so both backup values
                    // come from that read.
                    Settings.Configuration.Read();
                    var backupInfo = new
                    {
                        BackupMode = Settings.Configuration.BackupMode,
                        LastBackupcreated = Settings.Configuration.LastBackupCreated
                    };
                    return backupInfo;
                }
                return HttpStatusCode.Unauthorized;
            };

            Post["/auth"] = x =>
            {
                // No form fields are checked in this mode; any caller gets a token for the DEFAULT
                // administrator.
                if (Settings.Configuration.InstallationMode == InstallationMode.SingleComputer)
                {
                    var identity = new User() { Username = "DEFAULT", IsAdministrator = true };
                    return new
                    {
                        Token = tokenizer.Tokenize(identity, Context)
                    };
                }
                else
                {
                    string userName = Request.Form.UserName;
                    string password = Request.Form.Password;
                    User foundUser = null;

                    using (priroRoOrganizerContext db = new priroRoOrganizerContext())
                    {
                        // The username compares case-insensitively and the password exactly;
                        // SingleOrDefault throws if more than one row matches.
                        foundUser = db.Users.SingleOrDefault(u => u.Username.ToLower() == userName.ToLower() && u.Password == password);
                    }

                    if (foundUser == null)
                    {
                        return HttpStatusCode.Unauthorized;
                    }

                    return new
                    {
                        Token = tokenizer.Tokenize(foundUser, Context)
                    };
                }
            };
        }
    }
}
