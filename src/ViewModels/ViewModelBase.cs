/*
 * Gives each view model its own observable AccessLevel, copied from the shared service at
 * construction and then updated by the service's change event, so bindings see every change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PRIVINEX.Data;
using PRIVINEX.Services;

namespace PRIVINEX.ViewModels;

/// <summary>Keeps AccessLevel in step with the shared access level service.</summary>
public partial class ViewModelBase : ObservableRecipient
{
    protected IAccessLevelService AccessLevelService { get; }

    [ObservableProperty] private AccessLevel _accessLevel;

    public ViewModelBase(IAccessLevelService accessLevelService)
    {
        AccessLevelService = accessLevelService;
        AccessLevel = accessLevelService.AccessLevel;
        // Handlers that subclasses add to the same event later run after this one, so they already
        // read the new level.
        accessLevelService.AccessLevelChanged += level => AccessLevel = level;
    }
}
