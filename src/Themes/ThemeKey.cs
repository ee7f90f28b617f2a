/*
 * Lists two theme choices; Light is zero, so an unset value means Light.
 */
namespace PRIVINEX.Themes;
public enum ThemeKey
{
    Light,
    Dark,
}
