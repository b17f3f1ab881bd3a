using System.ComponentModel;

namespace fenlenex.win.Canister.CanisterEngine.Enums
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
