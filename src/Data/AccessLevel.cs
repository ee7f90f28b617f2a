/*
 * Defines three access levels; Default is zero, so unset values read as Default.
 */
namespace PRIVINEX.Data;

public enum AccessLevel
{
    Default,
    Admin,
    Edit
}
