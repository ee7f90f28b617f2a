using PRIVINEX.Data;
using PRIVINEX.Services;
using Serilog;

namespace PRIVINEX.Services;

using PRIVINEX.Data;             // For ServerData
using System;                // For Exception and AppDomain
using System.Collections.Generic; // For List<T>
using System.IO;             // For File
using System.Linq;           // For LINQ methods like Select(), FirstOrDefault(), etc.
using System.Xml.Linq;       // For XDocument and XElement
using System.Xml.XPath;

/// <summary>A Simple Service to load and save settings from our XML configuration file</summary>
public static class ConfigLoadingService
{
    /// <summary>The path and file where we will read and write our settings</summary>
    private static string _configPath = AppDomain.CurrentDomain.BaseDirectory + "DalviRix.dll.config";
    /// <summary>A logger for this class</summary>
    private static readonly ILogger _logger = Log.ForContext(typeof(PRIVINEX.Services.ConfigLoadingService));

    /// <summary>Loads the list of servers from the XML configuration file.</summary>
    /// <returns>The list of servers loaded from the file.</returns>
    public static List<ServerData> LoadServers() =>
        XDocument.Load(_configPath)
            .Descendants("Server")
            .Select(s => new ServerData
            { 
                Name = (string?)s.Attribute("name") ?? "Un-named Server", 
                Domain = (string?)s.Attribute("domain") ?? "localhost", 
                BotPort = (int?)s.Attribute("BotPort") ?? 8090,
                WmsPort = (int?)s.Attribute("WmsPort") ?? 8083,
                WebSocketPort = (int?)s.Attribute("WebSocketPort") ?? 8091,
                TranslateX = (double?)s.Attribute("TranslateX") ?? 0,
                TranslateY = (double?)s.Attribute("TranslateY") ?? 0,
                Scale = (double?)s.Attribute("Scale") ?? 1.0,
                Rotation = (int?)s.Attribute("Rotation") ?? 1

            })
            .ToList();

    /// <summary>Gets the XML element for the server with the specified name.</summary>
    /// <param name="config">The XML document.</param>
    /// <param name="serverName">The name of the server.</param>
    /// <returns>The server element, or null if not found.</returns>
    private static XElement? GetServerElement(XDocument config, string serverName) =>
        config.Descendants("Server")
            .FirstOrDefault(s => (string?)s.Attribute("name") == serverName);


    /// <summary>
    /// Saves the transformation settings for a server.
    /// </summary>
    /// <param name="server">The server whose settings will be saved.</param>
    public static void SaveTransformSettings(ServerData server)
    {
            // Offset and scale are saved together, in one load and write of the file.
            SaveServerAttributes(server, new Dictionary<string, object>
            {
                ["TranslateX"] = server.TranslateX,
                ["TranslateY"] = server.TranslateY,
                ["Scale"] = server.Scale
            });
    }

    /// <summary>Saves the rotation setting for a server.</summary>
    /// <param name="server">The server to save the rotation setting for.</param>
    public static void SaveRotation(ServerData server)
    {
        // Rotation is saved separately, so rotating never rewrites the offset or scale.
        SaveServerAttributes(server, new Dictionary<string, object>
        {
            ["Rotation"] = server.Rotation
        });
    }

    /// <summary>Saves the specified server attributes to the XML file.</summary>
    /// <param name="server">The server data.</param>
    /// <param name="updates">The attributes to save and their values.</param>
    public static void SaveServerAttributes(ServerData server, Dictionary<string, object> updates)
    {
        try
        {
            // Reloading the file on every save keeps settings already written for other servers,
            // because each save changes only one element of the current file.
            XDocument config = XDocument.Load(_configPath);
            // Servers are matched by name. If two entries share a name, only the first one is
            // updated.
            XElement? serverElement = GetServerElement(config, server.Name);

            if (serverElement is not null)
            {
                // SetAttributeValue adds an attribute that is missing and overwrites one that
                // exists. Double values are written in XML invariant format, so the (double?)
                // casts in LoadServers read them back the same way.
                foreach (var kvp in updates)
                    serverElement.SetAttributeValue(kvp.Key, kvp.Value);

                // The file is written only when a matching server was found, so an unknown name
                // never rewrites the file.
                config.Save(_configPath);
                _logger.Debug($"Saved settings for server {server.Name}: {string.Join(", ", updates.Keys)}");
            }
            else
            {
                // This happens when the name was renamed or removed in the file after it was
                // loaded.
                _logger.Warning($"Server '{server.Name}' not found in config.");
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged and swallowed, such as a missing or locked file or malformed
            // XML. The caller is never told, and the in-memory settings stay changed.
            _logger.Error($"Failed to save server settings: {ex.Message}");
        }
    }
}
