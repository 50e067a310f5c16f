namespace Nameplate.Ui.Logic.Main;

/// <summary>
/// The settings the user can switch on and off.
/// </summary>
public enum SettingKey { KeepTogether, ChangeExtension, RenameFolders, ShowHidden, ExplorerMenu }
