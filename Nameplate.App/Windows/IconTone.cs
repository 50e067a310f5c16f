namespace Nameplate.App.Windows;

/// <summary>Which background a pictogram is drawn for; see <see cref="Theme.IconTone"/>.</summary>
public enum IconTone
{
    OnLight,
    OnDark
}
