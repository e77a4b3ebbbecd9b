/*
 * Contract for objects exposing a read-only flag for whether changes remain unsaved.
 */
namespace Work_Hub.Interfaces;

public interface IHasUnsavedChanges
{
    bool HasUnsavedChanges { get; }
}
