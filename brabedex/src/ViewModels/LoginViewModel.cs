/*
 * Drives the sign-in window: it loads saved settings and credentials at construction, validates
 * the entered service URL and credentials, and authenticates by password or by SSO. On success it
 * stores the session and hands the result to MainViewModel. Settings live in a JSON config file
 * under the user's roaming application data, while a password is kept only in the store behind
 * CredentialManager. Both login paths follow the same order: validate, copy inputs into _config,
 * authenticate, persist preferences, then CompleteSuccessfulLogin. IsLoading is raised for the
 * duration of each attempt and gates both login commands through CanLogin, and every caught
 * failure ends in ErrorMessage.
 */
using NLog;
using brabedex.Models.Logs;
using Podium.Shared.Common.Models;
using Podium.Shared.Config;
using Podium.Shared.Models;
using Podium.Shared.Services.Auth;
using brabedex.Services.Auth;
using Podium.Shared.Services;
using RestSharp;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Environment = System.Environment;

namespace brabedex.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly MainViewModel _mainVm;
        private PodiumAuthService _authService;
        private PodiumSsoAuthService _ssoAuthService;
        /// <summary>
        /// Loaded from disk in the constructor and exposed by GetConfig. The login paths update it
        /// in memory before authenticating, and PersistLoginPreferences decides what reaches the
        /// file.
        /// </summary>
        private AppConfig _config;

        private string _podiumUrl;
        public string PodiumUrl
        {
            get => _podiumUrl;
            set
            {
                _podiumUrl = value;
                OnPropertyChanged(nameof(PodiumUrl));
                ErrorMessage = ""; // Clear error when user types
            }
        }

        private string _username;
        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        private string _password;
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        private bool _rememberMe = false;
        public bool RememberMe
        {
            get => _rememberMe;
            set { _rememberMe = value; OnPropertyChanged(nameof(RememberMe)); }
        }

        private bool _isLoading = false;
        public bool IsLoading
        {
            get => _isLoading;
            set 
            { 
                _isLoading = value; 
                OnPropertyChanged(nameof(IsLoading)); 
            }
        }

        /// <summary>
        /// HasError is derived from this, so the setter raises both notifications; null and empty
        /// both mean no error.
        /// </summary>
        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set { 
                _errorMessage = value; 
                OnPropertyChanged(nameof(ErrorMessage)); 
                OnPropertyChanged(nameof(HasError));
            }
        }

        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        public ICommand LoginCommand { get; }
        public ICommand SsoLoginCommand { get; }
        public ICommand OpenUrlCommand { get; }

        /// <summary>
        /// LoadConfig runs before the commands are created, so the bound fields already hold saved
        /// values when the view first reads them.
        /// </summary>
        public LoginViewModel(MainViewModel vm)
        {
            _mainVm = vm;
            
            LoadConfig();

            LoginCommand = new RelayCommand(Login, CanLogin);
            SsoLoginCommand = new RelayCommand(LoginWithSso, CanLogin);
            OpenUrlCommand = new RelayCommand(OpenUrl);
        }

        public IAppConfig GetConfig()
        {
            return _config;
        }

        /// <summary>
        /// Loads configuration from config file and credentials from user storage.
        /// </summary>
        private void LoadConfig()
        {
            var configPath = GetConfigPath();
            _config = AppConfig.LoadFromFile(configPath);

            // Load metadata from config file (plain text, not sensitive)
            PodiumUrl = _config.PodiumUrl;
            Username = _config.UserEmail;
            Password = string.Empty;
            RememberMe = _config.RememberMe;
            // Credentials from the store take precedence over the config file: a stored email
            // replaces the username and password, replaces the URL when one was stored, and turns
            // RememberMe on.
            var (savedEmail, savedPassword, savedPodiumUrl) = CredentialManager.LoadCredentials();
            if (!string.IsNullOrWhiteSpace(savedEmail))
            {
                Username = savedEmail;
                Password = savedPassword;
                PodiumUrl = string.IsNullOrWhiteSpace(savedPodiumUrl) ? PodiumUrl : savedPodiumUrl;
                RememberMe = true;
            }
            else if (!string.IsNullOrWhiteSpace(_config.UserPassword))
            {
                // Legacy migration: move any previously plain-text password into the
                // secure store if the user wants it remembered.
                Password = _config.UserPassword;
                // The legacy password goes to the store only when RememberMe was set. It is
                // blanked in the config file and written back in either case, so it is read from
                // the file at most once.
                if (_config.RememberMe)
                {
                    CredentialManager.SaveCredentials(Username, Password, PodiumUrl);
                }
                _config.UserPassword = string.Empty;
                _config.SaveToFile(GetConfigPath());
            }
        }

        /// <summary>
        /// Both login commands are disabled while an attempt is running.
        /// </summary>
        private bool CanLogin(object parameter)
        {
            return !IsLoading;
        }

        /// <summary>
        /// Initiates login using Microsoft SSO.
        /// </summary>
        private void LoginWithSso(object parameter)
        {
            // SSO needs only a valid URL. The username, if any, is passed trimmed to the SSO
            // service, and a non-empty email in the result replaces it.
            try
            {
                IsLoading = true;
                ErrorMessage = "";

                if (string.IsNullOrWhiteSpace(PodiumUrl))
                {
                    ErrorMessage = "Podium URL is required";
                    // Returning inside the try still runs the finally, so IsLoading is reset on
                    // every validation failure.
                    return;
                }

                if (!IsValidPodiumUrl(PodiumUrl))
                {
                    ErrorMessage = "Invalid Podium URL format.\n\nExpected format:\n" +
                                  "  https://[tenant].app.podium.io (Production)\n" +
                                  "  https://[tenant].app-qa.podium.io (QA)\n" +
                                  "  https://[tenant].app-dev.podium.io (Dev)\n\n" +
                                  "Examples:\n  https://yourtenant.app.podium.io\n  https://podium.app-qa.podium.io";
                    return;
                }

                // These values change only in memory; nothing is written to disk unless
                // authentication succeeds and PersistLoginPreferences runs.
                _config.PodiumUrl = PodiumUrl.Trim();
                _config.UserEmail = Username?.Trim() ?? string.Empty;
                _config.UserPassword = string.Empty;
                _config.RememberMe = RememberMe;

                _ssoAuthService = new PodiumSsoAuthService(_config);
                var authResult = _ssoAuthService.AuthenticateWithMicrosoft(Username?.Trim());
                if (!string.IsNullOrWhiteSpace(authResult.Email)) Username = authResult.Email;
                // No password is passed, so with RememberMe on any stored credentials are deleted
                // while the email is kept in the config file.
                PersistLoginPreferences(null);
                CompleteSuccessfulLogin(authResult);
            }
            catch (AuthenticationException authEx)
            {
                // Authentication and argument errors show their own message; anything else is
                // shown with a prefix and logged with its stack trace.
                ErrorMessage = authEx.Message;
                Logger.Error($"SSO authentication failed: {authEx.Message}");
            }
            catch (ArgumentException ex)
            {
                ErrorMessage = ex.Message;
                Logger.Error($"Invalid URL: {ex.Message}");
            }
            catch (Exception ex)
            {
                ErrorMessage = "Unexpected error:\n" + ex.Message;
                Logger.Error($"SSO login error: {ex.Message}\n{ex.StackTrace}");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Executes login by validating credentials and configuring Podium services.
        /// Handles configuration updates and error management, displaying errors to the user.
        /// </summary>
        private void Login(object parameter)
        {
            try
            {
                IsLoading = true;
                ErrorMessage = "";

                // The password comes from a PasswordBox passed as the command parameter when there
                // is one. Otherwise it comes from the Password property, which LoadConfig may have
                // filled from the store.
                var passwordBox = parameter as PasswordBox;
                string password = passwordBox?.Password ?? Password;

                // Validate inputs
                if (string.IsNullOrWhiteSpace(PodiumUrl))
                {
                    ErrorMessage = "Podium URL is required";
                    return;
                }

                if (string.IsNullOrWhiteSpace(Username))
                {
                    ErrorMessage = "Email is required";
                    return;
                }

                if (string.IsNullOrWhiteSpace(password))
                {
                    ErrorMessage = "Password is required";
                    return;
                }

                // Validate URL format
                if (!IsValidPodiumUrl(PodiumUrl))
                {
                    // The format is checked only after all fields are present, so an empty
                    // password is reported before a malformed URL.
                    ErrorMessage = "Invalid Podium URL format.\n\nExpected format:\n" +
                                  "  https://[tenant].app.podium.io (Production)\n" +
                                  "  https://[tenant].app-qa.podium.io (QA)\n" +
                                  "  https://[tenant].app-dev.podium.io (Dev)\n\n" +
                                  "Examples:\n  https://yourtenant.app.podium.io\n  https://podium.app-qa.podium.io";
                    return;
                }

                _config.PodiumUrl = PodiumUrl.Trim();
                _config.UserEmail = Username.Trim();
                _config.UserPassword = string.Empty;
                _config.RememberMe = RememberMe;

                // A new auth service is built for each attempt from the updated _config, so it
                // sees the trimmed URL just entered.
                _authService = new PodiumAuthService(_config);
                
                // Authenticate
                var authResult = _authService.Authenticate(Username.Trim(), password);

                // Update config and close
                PersistLoginPreferences(password);
                // Preferences are persisted only after Authenticate returns, so a failed attempt
                // leaves the saved file and the store as they were.
                CompleteSuccessfulLogin(authResult);

            }
            catch (AuthenticationException authEx)
            {
                ErrorMessage = authEx.Message;
                Logger.Error($"Authentication failed: {authEx.Message}");
            }
            catch (ArgumentException argEx)
            {
                ErrorMessage = argEx.Message;
                Logger.Error($"Invalid URL: {argEx.Message}");
            }
            catch (Exception ex)
            {
                ErrorMessage = "Unexpected error:\n" + ex.Message;
                Logger.Error($"Login error: {ex.Message}\n{ex.StackTrace}");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// With RememberMe on, the full config is saved. The password is then stored with the
        /// trimmed email and URL, or stored credentials are deleted when no password is given, as
        /// on the SSO path. With it off, a fresh config holding only the URL is saved and stored
        /// credentials are deleted, so only the URL is kept.
        /// </summary>
        private void PersistLoginPreferences(string passwordToRemember)
        {
            _config.PodiumUrl = PodiumUrl?.Trim();
            _config.UserEmail = RememberMe ? Username?.Trim() ?? string.Empty : string.Empty;
            _config.UserPassword = string.Empty;
            _config.RememberMe = RememberMe;

            if (RememberMe)
            {
                _config.SaveToFile(GetConfigPath());

                if (!string.IsNullOrWhiteSpace(passwordToRemember))
                    CredentialManager.SaveCredentials(Username.Trim(), passwordToRemember, PodiumUrl.Trim());
                else
                    CredentialManager.DeleteCredentials();
            }
            else
            {
                // A new AppConfig is written instead of _config, so only the URL reaches the file,
                // as typed rather than trimmed; any other settings take AppConfig's initial
                // values.
                var clearedConfig = new AppConfig
                {
                    PodiumUrl = PodiumUrl,
                    UserEmail = string.Empty,
                    UserPassword = string.Empty,
                    RememberMe = false
                };
                clearedConfig.SaveToFile(GetConfigPath());
                CredentialManager.DeleteCredentials();
            }
        }

        /// <summary>
        /// The session holder gets the auth result before MainViewModel is told, so it is already
        /// set when InitialLogin runs. ErrorMessage is cleared last, which also makes HasError
        /// false.
        /// </summary>
        private void CompleteSuccessfulLogin(AuthDto authResult)
        {
            SessionManager.Instance.SetAuth(authResult);

            Logger.Info("✅ Authenticated to: " + authResult.TenantInfo.TenantId);
            Logger.Info("Environment: " + authResult.TenantInfo.Environment);
            Logger.Info("Base URL: " + authResult.TenantInfo.BaseUrl);
            Logger.Info("Email: " + authResult.Email);

            _mainVm.InitialLogin(authResult);
            ErrorMessage = null;
        }

        /// <summary>
        /// Validates URL is an HTTPS Podium app URL (host contains ".app" and ends in ".podium.io").
        /// </summary>
        private bool IsValidPodiumUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;

            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;

            // The host is lowercased so the suffix and substring checks ignore case; Uri already
            // reports the scheme in lowercase.
            string host = uri.Host.ToLower();
            
            // Must use HTTPS
            if (uri.Scheme != "https")
                return false;
            
            if (!host.EndsWith(".podium.io"))
                return false;
            
            if (!host.Contains(".app"))
                return false;

            return true;
        }

        /// <summary>
        /// Gets the path to the user's configuration file.
        /// </summary>
        private string GetConfigPath()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // A null REVIT_VERSION falls back to a fixed folder name. The folder is created on
            // every call, which does nothing if it already exists, so callers can read or write
            // the file without checking.
            var configFolder = Path.Combine(appData, "Autodesk", "Revit", "Addins", Constants.REVIT_VERSION ?? "2025", "Podium", "Config");
            Directory.CreateDirectory(configFolder);
            return Path.Combine(configFolder, "config.json");
        }

        /// <summary>
        /// Opens a URL in the default web browser.
        /// </summary>
        private void OpenUrl(object parameter)
        {
            // Only a non-empty string parameter is opened. UseShellExecute hands it to the shell
            // so the default handler for the URL opens it, and failures go to a message box.
            if (parameter is string url && !string.IsNullOrEmpty(url))
            {
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error opening URL: " + ex.Message);
                }
            }
        }
    }
}
