/*
 * Defines two sort keys, current name and new name, with explicit integer values.
 */
namespace Nameplate.Ui.Logic.Main;

public enum SortColumn {
    CurrentName = 0,
    NewName = 1
}
