#region Usings

using System.ComponentModel;

#endregion

namespace Jalnovik.AspNetCore;

#region Related Types

/// <summary>Defines a set of related features the application that will be implemented.</summary>
[Flags]
[DefaultValue(WebApi)]
public enum AspNetCoreApplicationType
{
    /// <summary>The application is only designed to service web API calls.</summary>
    WebApi = 0b0000_0000_0001, // 1

    /// <summary>The application supports both the web API and HTML-based UI (also called "HTML web services").</summary>
    WebAppWithApi = 0b0000_0000_0010 // 2
}

#endregion
