/*
 * Role and authentication-strength values; FileDataLink parses them by name, ignoring case.
 */
namespace Agilent.MicroArrayScanner.ExtDataLib
{
    public enum eAGWRoles { eAnonymous, eOperator, eUser, eAdmin };

    public enum eAuthentication { eStrongAuthentication, eSessionAuthentication, eWeakAuthentication };
}
