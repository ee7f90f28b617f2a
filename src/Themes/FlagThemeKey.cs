/*
 * Lists flag theme choices; Default is zero, so it is the unset value.
 */
namespace PRIVINEX.Themes;
public enum FlagThemeKey
{
    Default,
    Alpha,
}
