/*
 * Lists the message box kinds. With no explicit values, MsgBoxInfo is 0 and the default, and the
 * others are 1 and 2.
 */
namespace Agilent.MicroArrayScanner.UILib
{
    public enum MsgBoxType
    {
        MsgBoxInfo,
        MsgBoxWarn,
        MsgBoxErr
    }
}
