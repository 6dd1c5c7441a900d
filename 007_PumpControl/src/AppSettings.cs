/*
 * Holds the program's configuration as a mutable object that System.Text.Json reads and writes.
 * Each property is backed by a private field whose initializer supplies the value used when the
 * JSON omits that property. The DebuggerBrowsable attributes hide the fields from debugger views
 * so that only the properties show. JsonIgnore keeps the two derived connection-string properties
 * out of the saved file.
 */
using System.Diagnostics;
using System.Text.Json.Serialization;
using Microsoft.Data.SqlClient;

namespace PumpControl;

public class AppSettings
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _language = "en";

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _licenseId = "";

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _licenseIdFromPrimeCare = false;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _connectionString = "Host=127.0.0.1;Port=5432;Database=pumpcontrol;Username=pumpcontrol;Password=pumpcontrol";

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _cloudApiBaseAddress = "";

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _password = "";

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _apiServicePort = 38300;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _apiUsername = "admin";

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _apiPassword = "";

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _limeServerAddress = "127.0.0.1";

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _limeServerPort = 1884;

    public string Language
    {
        get => _language;
        set => _language = value;
    }

    public string LicenseID
    {
        get => _licenseId;
        set => _licenseId = value;
    }

    /// <summary>
    /// Set by ApplicationSettings.Read whenever the external install folder exists, marking
    /// LicenseID as taken from that folder rather than from this file.
    /// </summary>
    public bool LicenseIdFromPrimeCare
    {
        get => _licenseIdFromPrimeCare;
        set => _licenseIdFromPrimeCare = value;
    }

    /// <summary>
    /// Alias that returns ConnectionString; JsonIgnore stops it from being saved as a second copy
    /// of the same value.
    /// </summary>
    [Obsolete]
    [JsonIgnore]
    public string DBConnectionString => ConnectionString;

    public string ConnectionString
    {
        get => _connectionString;
        set => _connectionString = value;
    }

    [JsonIgnore]
    public string ConnectionStringNoInitialCatalog
    {
        get
        {
            // Parses the stored string, blanks the database name and turns it back into text, so a
            // connection can reach the server without selecting a database; it is rebuilt on every
            // read.
            var builder = new SqlConnectionStringBuilder(ConnectionString);
            builder.InitialCatalog = "";
            return builder.ConnectionString;
        }
    }

    public string CloudApiBaseAddress
    {
        get => _cloudApiBaseAddress;
        set => _cloudApiBaseAddress = value;
    }

    public string Password
    {
        get => _password;
        set => _password = value;
    }

    public int ApiServicePort
    {
        get => _apiServicePort;
        set => _apiServicePort = value;
    }

    /// <summary>
    /// Login of the clients HttpClientFactoryWithAuth makes; the password has no default.
    /// </summary>
    public string ApiUsername
    {
        get => _apiUsername;
        set => _apiUsername = value;
    }

    public string ApiPassword
    {
        get => _apiPassword;
        set => _apiPassword = value;
    }

    /// <summary>
    /// Address and port of the Lime unit server (the MQTT broker the program starts on this machine).
    /// </summary>
    public string LimeServerAddress
    {
        get => _limeServerAddress;
        set => _limeServerAddress = value;
    }

    public int LimeServerPort
    {
        get => _limeServerPort;
        set => _limeServerPort = value;
    }
}
