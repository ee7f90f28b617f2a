using System;
using PRIVINEX.Data;

namespace PRIVINEX.Services;

/// <summary>Holds the signed-in user's level; every change is announced through AccessLevelChanged.</summary>
public class AccessLevelService : IAccessLevelService
{
    private AccessLevel _accessLevel;

    public AccessLevel AccessLevel
    {
        get => _accessLevel;
        set
        {
            if (_accessLevel == value) return;
            _accessLevel = value;
            AccessLevelChanged?.Invoke(value);
        }
    }

    public event Action<AccessLevel>? AccessLevelChanged;
}
