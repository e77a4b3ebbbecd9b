namespace Work_Hub.Models;

/// <summary>
/// Defines the subscription tiers for WorkHub.
/// </summary>
public enum SubscriptionPlan
{
    Free,
    Starter,
    Basic,
    Business,
    Professional,
    Enterprise,
    Corporate
}
