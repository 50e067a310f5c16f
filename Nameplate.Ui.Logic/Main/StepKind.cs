/*
 * Defines eight step kinds, each pinned to an explicit integer from zero to seven.
 */
namespace Nameplate.Ui.Logic.Main;

public enum StepKind {
    ReplaceText = 0,
    AddText = 1,
    Remove = 2,
    Number = 3,
    ChangeCase = 4,
    UseDate = 5,
    CleanUp = 6,
    ReformatDate = 7
}
