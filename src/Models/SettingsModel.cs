/*
 * Holds the configured servers and the currently selected one as observable state, reached through
 * a lazily created shared instance. The constructor loads servers from the config service; a null
 * or empty result, or a failure of the IO, access or XML kinds, leaves an empty list and selects a
 * built-in local default server. The constructor is public, so other code can still create
 * separate copies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using CommunityToolkit.Mvvm.ComponentModel;
using PRIVINEX.Data;
using PRIVINEX.Services;
using Serilog;

namespace PRIVINEX.Models
{
    public partial class SettingsModel : ObservableRecipient
    {
        /// <summary>
        /// Lazy defers loading until Instance is first read, and its default thread-safe mode runs
        /// the constructor only once.
        /// </summary>
        private static readonly Lazy<SettingsModel> _instance = new(() => new SettingsModel());
        private readonly ILogger _logger = Serilog.Log.ForContext<SettingsModel>();
        /// <summary>
        /// The same object is assigned in every fallback path.
        /// </summary>
        private static readonly ServerData _defaultServerData = new()
        {
            Name = "Default",
            Domain = "LocalHost",
            BotPort = 8090,
            WmsPort = 8083
        };

        [ObservableProperty] private ObservableCollection<ServerData> _servers;
        [ObservableProperty] private ServerData _selectedServer;

        public SettingsModel()
        {
            try
            {
                List<ServerData> servers = ConfigLoadingService.LoadServers();

                if (servers == null || servers.Count == 0)
                {
                    _logger.Warning("No servers found. Server list is empty.");
                    Servers = [];
                    SelectedServer = _defaultServerData;
                    return;
                }

                Servers = new ObservableCollection<ServerData>(servers);
                // Servers is not empty here, so FirstOrDefault returns the first entry; the
                // default is used only if that entry is itself null.
                SelectedServer = Servers.FirstOrDefault() ?? _defaultServerData;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or XmlException)
            {
                _logger.Error(ex, "Error loading servers.");
                // Returning here leaves both properties unassigned; the finally block below
                // supplies them.
                return;
            }
            finally
            {
                // Runs on every path, including exceptions not caught above, so Servers and
                // SelectedServer are never left null.
                Servers ??= new ObservableCollection<ServerData>();
                SelectedServer ??= _defaultServerData;
            }
        }

        public static SettingsModel Instance => _instance.Value;

        /// <summary>
        /// Assigning through the generated property raises the same change notification as setting
        /// SelectedServer directly.
        /// </summary>
        public void setSelectedServer(ServerData server)
        {
            SelectedServer = server;
        }
    }
}
