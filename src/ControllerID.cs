/// <summary>
/// Controller identities: Any is 0, pads are 1 to 16, and the keyboard is 17 under two names.
/// </summary>
public enum ControllerID
{
    Any = 0,
    P1 = 1, P2, P3, P4, P5, P6, P7, P8, P9, P10, P11, P12, P13, P14, P15, P16,
    KB = 17,
    KEYBOARD = KB
}
