using System.Collections.Frozen;

namespace Work_Hub.Services;

public enum FeatureAccess
{
    /// <summary>User's plan includes this feature at full capability.</summary>
    Full,

    /// <summary>Feature is visible but runs in preview / limited mode.</summary>
    Preview,

    /// <summary>Feature is hidden/blocked — user must upgrade.</summary>
    Locked
}
