/*
 * Engine states, each with a DescriptionAttribute text; the text for CPC is "Preflight Checks".
 */
using System.ComponentModel;

namespace FenleNex.Win.Canister.CanisterEngine.Enums
{
  public enum EngineStatus
  {
    [Description("Idle")]
    IDLE,
    [Description("Busy")]
    BUSY,
    [Description("Preflight Checks")]
    CPC
  }
}
