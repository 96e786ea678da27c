/*
 * Colour theme choices: follow the system, light, or dark.
 */
namespace ARCadeOS.Core.Settings;

public enum ThemeMode
{
    System,
    Light,
    Dark
}
