using CommunityToolkit.Mvvm.ComponentModel;
using PRIVINEX.Data;

namespace PRIVINEX.Entity;

public partial class PodTile(float topOffset, float leftOffset, StorageData pod) : Tile(topOffset, leftOffset)
{
    [ObservableProperty] private StorageData _podInformation = pod;

    /// <summary>Set by a pod search; the layer pulses a triggered pod.</summary>
    [ObservableProperty] private bool _isTriggered;

    [ObservableProperty] private bool _isSelected;

    /// <summary>The user's access level, which picks the pod image.</summary>
    private AccessLevel _podAccessLevel;

    public AccessLevel podAccessLevel
    {
        get => _podAccessLevel;
        set => SetProperty(ref _podAccessLevel, value);
    }

    public double LightEmitterRate => PodInformation.LightEmitterRate;

    public bool ShowLightEmitterRanges => LightEmitterRate > 0;

    public override int Layer => 1;

    public void SetSelected()
    {
        IsSelected = true;
    }

    public void Deselect()
    {
        IsSelected = false;
    }
}
