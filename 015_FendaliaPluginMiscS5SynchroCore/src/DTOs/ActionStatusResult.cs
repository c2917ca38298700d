/*
 * Lists the outcomes an action can report, including duplicate-record errors.
 */
using Fendalia.Plugin.Misc.S5SynchroCore.DTOs.Items;

namespace Fendalia.Plugin.Misc.S5SynchroCore.DTOs;

public enum ActionStatusResult 
{ 
    Succes,
    Error,
    ErrorLoad,
    ErrorSave,
    AlreadyExists,
    UserAlreadyExists
}
