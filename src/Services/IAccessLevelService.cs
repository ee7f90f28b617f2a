/*
 * Exposes a settable current access level and an event that carries an AccessLevel.
 */
using PRIVINEX.Data;
using System;

namespace PRIVINEX.Services;

public interface IAccessLevelService
{
    AccessLevel AccessLevel { get; set; }
    event Action<AccessLevel> AccessLevelChanged;
}
