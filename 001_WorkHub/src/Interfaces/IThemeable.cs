/*
 * Contract for objects that restyle themselves from a dark-mode flag, false meaning light.
 */
namespace Work_Hub.Interfaces;

public interface IThemeable
{
    void ApplyTheme(bool isDarkMode);
}
