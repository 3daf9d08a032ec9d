namespace Agilent.MicroArrayScanner.ExtDataLib
{
    /// <summary>
    /// Who logs on to the external data link and what the link granted: the caller fills
    /// UserName and AGWServer, Authenticate fills Role and AuthenticationStrength.
    /// </summary>
    public class AuthenticationRecord
    {
        public string UserName { get; set; }
        public string AGWServer { get; set; }
        public eAGWRoles Role { get; set; }
        public eAuthentication AuthenticationStrength { get; set; }
    }
}
