using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using vsmPanel.Base;
using vsmPanel.Lib.Interop;
using vsmPanel.Properties;

namespace vsmPanel.Core
{
    /// <summary>
    /// Holds the identity used for rights checks, which starts as the process user and is replaced
    /// after a successful credential logon.
    /// </summary>
    public sealed class SecurityManager : IDisposable {
        // The credentials which have been used to log on to the current session.
        private System.Net.NetworkCredential _networkCredential;

        /// <summary>
        /// Token for logon/identity
        /// </summary>
        private IntPtr _userToken = IntPtr.Zero;

        #region Initialization

        public SecurityManager()
        { 
            UserIdentity = WindowsIdentity.GetCurrent();
        }

        #endregion Initialization

        #region Public properties

        public WindowsIdentity UserIdentity
        {
            get;
            private set;
        }

        public NetworkCredential CurrentCredential
        {
            get
            {
                return _networkCredential;
            }
        }

        /// <summary>
        /// checks admin privilege of the current user, including a logged-on admin via RDP.
        /// </summary>
        public bool HasAdminPrivilege
        {
            get
            {
                // Passes false, so a limited split token also counts as admin here.
                return CheckForAdminPrivilege(false);
            }
        }

        #endregion Public properties

        #region public Methods

        /// <summary>
        /// validates the current user account for admin privileges
        /// </summary>
        /// <param name="isElevationRequired">checks whether elevation is required to gain administrator previlige.</param>
        public bool CheckForAdminPrivilege(bool isElevationRequired)
        {
            // Nothing to do, if the user isn't logged on.
            if (UserIdentity == null)
            {
                return false;
            }

            // Members of the local Administrators group will always have admin privilege, because
            // the user gets an 'Administrator code access' or membership.
            if (new System.Security.Principal.WindowsPrincipal(UserIdentity).IsInRole(
                WindowsBuiltInRole.Administrator))
            {
                return true;
            }

            // The previous check covers the majority of cases. If the user is past this check, it's either
            // a defined user that is not an administrator, or the user has logged in via RDP. In this 
            // case we cannot use the admin role check. We have to make an additional check for the full token 
            // and use that information to determine if the user has logged in with elevation or as a non-admin. 
            // Unfortunately, testing for the privilege alone is not enough, because non-admins can have this privilege
            // to be able to run the this very same code via RDP. But when we detect that the application has been
            // elevated, we can be sure that the user actually is an administrator.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT &&
                Environment.OSVersion.Version.Major >= 6)
            {
                // TokenElevationType comes back as a single 32-bit value, so an int-sized buffer
                // is enough.
                int tokenInformationLength = Marshal.SizeOf(typeof(int));
                IntPtr tokenInformation = Marshal.AllocHGlobal(tokenInformationLength);

                try
                {
                    bool succceed = PInvoke.GetTokenInformation(UserIdentity.Token, TokenInformationClass.TokenElevationType, tokenInformation, tokenInformationLength, ref tokenInformationLength);

                    if (!succceed)
                    {
                        // Gets the last Windows error.
                        var exception = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                        // Caught by the catch below, so the caller only sees false.
                        throw new InvalidOperationException("Couldn't get token information", exception);
                    }

                    TokenElevationType elevationType = (TokenElevationType)
                        Marshal.ReadInt32(tokenInformation);

                    switch (elevationType)
                    {
                        case TokenElevationType.Default:

                            // TokenElevationTypeDefault - User does not have a split token (user does 
                            // not have a limited token). This to be expected when the user logs on 
                            // through an RDP session while being a MemberOf Administrators, or when
                            // UAC is disabled (regkey EnableLUA = 0) or the user is non-admin.
                            // The default elevation type indicates that the User does not have a split 
                            // token and cannot find out if running elevated or not.
                            return false;

                        case TokenElevationType.Full:

                            // TokenElevationTypeFull - User has a split token, and the process is running 
                            // elevated. Assuming UAC is enabled.
                            return true;

                        case TokenElevationType.Limited:

                            // TokenElevationTypeLimited - User has a split token, but the process is not 
                            // running elevated. Assuming UAC is enabled.
                            // Do not throw an error (in case we have no admin privilege) when we want
                            // only to explicitly know if we have admin privilege in the access group. 
                            return (!isElevationRequired);
                        default:
                            return false;
                    }
                }
                catch
                {
                    // Any interop or cast failure is reported as no admin privilege.
                    return false;
                }
                finally
                {
                    // Frees the unmanaged buffer on every path, including the early returns in the
                    // switch.
                    if (tokenInformation != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(tokenInformation);
                    }
                }
            }
            return false;
        }

        public void ReleaseResource()
        {
            // Closes the token only when a logon has produced one.
            if(_userToken != IntPtr.Zero)
                PInvoke.CloseHandle(_userToken);
        }

        /// <summary>
        /// Tries to determine whether the user has write privileges on the local machine.
        /// </summary>
        /// <param name="permission">The access level to check for.</param>
        /// <returns>
        /// True if the user has write privileges, otherwise false.
        /// </returns>
        public bool CheckPermission(PermissonType permission)
        {
            // Only EditConfiguration can ever be granted, and only to an admin.
            return (permission == PermissonType.EditConfiguration) && HasAdminPrivilege;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Prompts the user for credentials and logs on with them as a local user.
        /// </summary>
        /// <param name="needsAdmin">whether the logged-on user must have admin privilege.</param>
        /// <param name="hwndParent">parent window of the credential prompt.</param>
        public bool ValidateLocalCredentials(bool needsAdmin, IntPtr hwndParent)
        {
            // Prompt the user for local credentials.
            PromptForCredentials(out _networkCredential, "vsmPanel", hwndParent);

            // Null here means the prompt was cancelled or failed.
            if (_networkCredential != null)
            {
                if (PInvoke.LogonUser(
                    _networkCredential.UserName,
                    _networkCredential.Domain,
                    _networkCredential.Password,
                    (int)LogonType.LOGON32_LOGON_INTERACTIVE,
                    (int)LogonProvider.LOGON32_PROVIDER_DEFAULT,
                    ref _userToken) && _userToken != IntPtr.Zero)
                {
                    // From here on the privilege checks test the newly logged-on user instead of
                    // the process user.
                    UserIdentity = new WindowsIdentity(_userToken);
                    if (needsAdmin)
                    {
                        if (HasAdminPrivilege)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }

                // Drops the credential whenever logon fails or the admin requirement is not met,
                // so CurrentCredential stays null after a rejected attempt.
                _networkCredential = null;
            }
            return false;
        }

        /// <summary>
        /// Prompts the user for credentials: The appropriate UI will be used depending
        /// on the OS running. The user credentials and domain will be stored in the
        /// networkCredential (null if the user pressed Cancel).
        /// </summary>
        /// <param name="networkCredential">out credentials.</param>
        /// <param name="serverName">target name used by the pre-Vista prompt.</param>
        void PromptForCredentials(out NetworkCredential networkCredential, string serverName, IntPtr hwndParent)
        {
            // Each buffer is sized to 100 characters; the Vista path passes these counts by
            // reference to the unpack call.
            int maxUsernameLength = 100;
            int maxPasswordLength = 100;
            int maxDomainLength = 100;
            StringBuilder username = new StringBuilder(maxUsernameLength);
            StringBuilder password = new StringBuilder(maxPasswordLength);
            StringBuilder domain = new StringBuilder(maxDomainLength);
            bool populated = false;

            CREDUI_INFO info = new CREDUI_INFO();
            info.cbSize = Marshal.SizeOf(info);
            info.pszCaptionText = Resources.CredentialWindowCaption;
            info.pszMessageText = Resources.CredentialWindowMessage;
            info.hwndParent = hwndParent; // The identifier of the parent window
            bool save = false;
            // Exactly one of the two prompts runs, because the version checks do not overlap.
            if (IsWindowsXP)
            {
                CREDUI_FLAGS flags = CREDUI_FLAGS.INCORRECT_PASSWORD | CREDUI_FLAGS.DO_NOT_PERSIST | CREDUI_FLAGS.REQUEST_ADMINISTRATOR;
                if (PInvoke.CredUIPromptForCredentials
                    (ref info, serverName, IntPtr.Zero, 0, username, maxUsernameLength, password, maxPasswordLength, ref save, flags) == CredUIReturnCodes.NO_ERROR)
                {
                    populated = true;
                }
            }

            if (IsWindowsVistaOrHigher)
            {
                // These UI's are displayed for Vista and higher
                uint authInBufferSize = 0;
                uint authPackage = 0;
                IntPtr inCredBuffer = IntPtr.Zero;
                uint outCredBufferSize = 0;
                if (PInvoke.CredUIPromptForWindowsCredentials(ref info, 0, ref authPackage, IntPtr.Zero,
                    authInBufferSize, ref inCredBuffer, ref outCredBufferSize, ref save,
                    1 /* generic credentials */) == 0)
                {
                    if (PInvoke.CredUnPackAuthenticationBuffer(1, inCredBuffer, outCredBufferSize,
                        username, ref maxUsernameLength, domain, ref maxDomainLength,
                        password, ref maxPasswordLength))
                    {
                        // The packed buffer is freed only when unpacking succeeds.
                        PInvoke.CoTaskMemFree(inCredBuffer);
                        populated = true;
                    }
                }
            }
            if (populated)
            {
                string unString = username.ToString();
                string[] splitString = unString.Split('\\');

                networkCredential = new NetworkCredential()
                {
                    UserName = unString.Contains("\\") ? splitString[1] : unString,
                    Password = password.ToString(),
                    Domain = unString.Contains("\\") ? splitString[0] : domain.ToString()
                };
            }
            else
            {
                networkCredential = null;
            }
        }

        private bool IsWindowsXP
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                // Matches version 5.1 and later in the 5.x line.
                return (os.Platform == PlatformID.Win32NT) &&
                    (os.Version.Major == 5) && (os.Version.Minor >= 1);
            }
        }

        private bool IsWindowsVistaOrHigher
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                return (os.Platform == PlatformID.Win32NT) && (os.Version.Major >= 6);
            }
        }
        #endregion Private Methods

        #region Implementation of IDisposable

        void IDisposable.Dispose() {
            ReleaseResource();
        }

        #endregion Implementation of IDisposable
    }
}
